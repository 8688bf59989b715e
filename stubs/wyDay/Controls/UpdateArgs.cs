// Stand-in for the event arguments of wyDay.Controls.AutomaticUpdaterBackend (wyDay's updater is
// not served): what the service's update handlers read.
using System;

namespace wyDay.Controls
{
	/// <summary>Before a step: a handler may cancel it.</summary>
	public class BeforeArgs : EventArgs
	{
		public bool Cancel { get; set; }
	}

	/// <summary>A step failed.</summary>
	public class FailArgs : EventArgs
	{
		public string ErrorTitle { get; set; }

		public string ErrorMessage { get; set; }
	}

	/// <summary>A step ended well; Version is the version in force (may be null).</summary>
	public class SuccessArgs : EventArgs
	{
		public string Version { get; set; }
	}

	public delegate void UpdateProgressChanged(object sender, int progress);

	public enum UpdateStepOn
	{
		Nothing,
		Checking,
		UpdateAvailable,
		DownloadingUpdate,
		ExtractingUpdate,
		UpdateDownloaded,
		UpdateReadyToInstall
	}

	public enum UpdateType
	{
		Automatic,
		CheckAndDownload,
		OnlyCheck,
		DoNothing
	}
}
