// Stand-in for wyDay.Controls.AutomaticUpdaterBackend (wyDay's updater is not served): the service
// checks for an update by running the updater program wyUpdate.exe beside it with
// wyUpdateCommandline, as the watchdog does. Exit code 0 means up to date; any other code, or no
// updater program (as here), raises CheckingFailed, so the service's update handlers run and nothing
// is ever installed. InstallNow starts the updater only once an update is ready to install, which
// this stand-in never reaches by itself.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace wyDay.Controls
{
	public class AutomaticUpdaterBackend
	{
		public const string UpdaterFileName = "wyUpdate.exe";

		public string GUID { get; set; }

		public UpdateType UpdateType { get; set; }

		public string ServiceName { get; set; }

		public string wyUpdateCommandline { get; set; }

		/// <summary>Folder of the updater program; by default the program's own.</summary>
		public string UpdaterFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

		public UpdateStepOn UpdateStepOn { get; private set; }

		public event EventHandler<BeforeArgs> BeforeChecking;
		public event EventHandler<FailArgs> CheckingFailed;
		public event EventHandler CloseAppNow;
		public event EventHandler ClosingAborted;
		public event EventHandler ReadyToBeInstalled;
		public event EventHandler UpdateAvailable;
		public event EventHandler<BeforeArgs> BeforeInstalling;
		public event EventHandler Cancelled;
		public event EventHandler<FailArgs> ExtractingFailed;
		public event UpdateProgressChanged ProgressChanged;
		public event EventHandler<BeforeArgs> BeforeDownloading;
		public event EventHandler<BeforeArgs> BeforeExtracting;
		public event EventHandler<FailArgs> DownloadingFailed;
		public event EventHandler<SuccessArgs> UpdateSuccessful;
		public event EventHandler<SuccessArgs> UpToDate;
		public event EventHandler<FailArgs> UpdateFailed;
		public event EventHandler UpdateStepMismatch;

		public bool IsInitialized { get; private set; }

		public void Initialize()
		{
			IsInitialized = true;
		}

		public void AppLoaded()
		{
		}

		private string UpdaterPath => Path.Combine(UpdaterFolder ?? string.Empty, UpdaterFileName);

		/// <summary>
		/// Checks in the background; false when a check is already running or a handler cancelled it.
		/// </summary>
		public bool ForceCheckForUpdate(bool recheck)
		{
			if (UpdateStepOn == UpdateStepOn.Checking)
				return false;
			var before = new BeforeArgs();
			BeforeChecking?.Invoke(this, before);
			if (before.Cancel)
				return false;

			UpdateStepOn = UpdateStepOn.Checking;
			Task.Run(() => Check());
			return true;
		}

		private void Check()
		{
			var path = UpdaterPath;
			try
			{
				if (!File.Exists(path))
				{
					Fail("The updater is missing", $"No updater program at \"{path}\".");
					return;
				}
				using (var process = Process.Start(new ProcessStartInfo(path, wyUpdateCommandline ?? string.Empty) { UseShellExecute = false }))
				{
					process.WaitForExit();
					if (UpdateStepOn != UpdateStepOn.Checking)
						return;
					if (process.ExitCode == 0)
					{
						UpdateStepOn = UpdateStepOn.Nothing;
						ProgressChanged?.Invoke(this, 100);
						UpToDate?.Invoke(this, new SuccessArgs());
					}
					else
					{
						Fail("The update check failed", $"The updater ended with code {process.ExitCode}.");
					}
				}
			}
			catch (Exception ex)
			{
				Fail("The update check failed", ex.Message);
			}
		}

		private void Fail(string title, string message)
		{
			UpdateStepOn = UpdateStepOn.Nothing;
			CheckingFailed?.Invoke(this, new FailArgs { ErrorTitle = title, ErrorMessage = message });
		}

		public void Cancel()
		{
			if (UpdateStepOn == UpdateStepOn.Nothing)
				return;
			UpdateStepOn = UpdateStepOn.Nothing;
			Cancelled?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Starts the updater to install the update that is ready, and asks the program to close.
		/// </summary>
		public bool InstallNow()
		{
			if (UpdateStepOn != UpdateStepOn.UpdateReadyToInstall)
			{
				UpdateStepMismatch?.Invoke(this, EventArgs.Empty);
				return false;
			}
			var before = new BeforeArgs();
			BeforeInstalling?.Invoke(this, before);
			if (before.Cancel)
			{
				ClosingAborted?.Invoke(this, EventArgs.Empty);
				return false;
			}
			Process.Start(new ProcessStartInfo(UpdaterPath, wyUpdateCommandline ?? string.Empty) { UseShellExecute = false })?.Dispose();
			CloseAppNow?.Invoke(this, EventArgs.Empty);
			return true;
		}
	}
}
