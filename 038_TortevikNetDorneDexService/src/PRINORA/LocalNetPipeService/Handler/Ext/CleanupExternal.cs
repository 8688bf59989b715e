/*
 * Extension methods that translate a download status into the end-status enum and a byte
 * backup-type code into a one-letter marker.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService.Handler.Ext
{
	using System;

	using global::Net.Tortevik.DorneDex.Log.Download;

	using global::PRINORA.Channel.Contract.DataContract.Enum;

	public static class CleanupExternal
	{
		#region Methods/Functions

		public static EndDownloadStatus ToDescktopEndInfo(this DownloadStatus downloadStatus)
		{
			switch (downloadStatus)
			{
				case DownloadStatus.Canceled:
					return EndDownloadStatus.Cancel;
				case DownloadStatus.Completed:
					return EndDownloadStatus.Success;
				case DownloadStatus.Error:
					return EndDownloadStatus.Fail;
				default:
					// Any status other than the three handled ones throws instead of mapping to a
					// default.
					throw new ArgumentOutOfRangeException(nameof(downloadStatus), downloadStatus, null);
			}
		}

		public static char ToBackupType(this byte value)
		{
			switch (value)
			{
				case 1:
					return 'f';
				case 2:
					return 'd';
				case 3:
					return 't';
				// Every other byte, including 0 and 4, yields 'F'.
				default:
					return 'F';
			}
		}

		#endregion
	}
}
