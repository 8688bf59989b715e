using System;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Core.Ext;
using Net.Tortevik.DorneDex.Log.Download;
using Net.Tortevik.DorneDex.Log.Download.Ext;
using Net.Tortevik.DorneDex.Log.Restore;
using Xunit;

namespace Tests.Log
{
	/// <summary>The byte ids the service stores for severities, restores and downloads.</summary>
	public class StatusIdTests
	{
		/// <summary>
		/// Ids 1 to 4 map in order. 0 and anything above 4 fall back to Debug rather than throwing.
		/// </summary>
		[Theory]
		[InlineData(1, Severity.Debug)]
		[InlineData(2, Severity.Info)]
		[InlineData(3, Severity.Warning)]
		[InlineData(4, Severity.Error)]
		[InlineData(0, Severity.Debug)]
		[InlineData(9, Severity.Debug)]
		public void SeverityId_UnknownIdsFallBackToDebug(byte id, Severity expected)
		{
			Assert.Equal(expected, SeverityExt.GetSeverity(id));
		}

		/// <summary>
		/// Only end states count as finished; a restore still running its after-restore scripts
		/// does not.
		/// </summary>
		[Theory]
		[InlineData(RestoreStatus.Restored, true)]
		[InlineData(RestoreStatus.Failed, true)]
		[InlineData(RestoreStatus.Cancelled, true)]
		[InlineData(RestoreStatus.Created, false)]
		[InlineData(RestoreStatus.Restoring, false)]
		[InlineData(RestoreStatus.AfterRestoreScriptsExecuting, false)]
		public void Restore_OnlyRestoredFailedAndCancelledAreFinished(RestoreStatus status, bool finished)
		{
			Assert.Equal(finished, status.IsFinished());
		}

		/// <summary>
		/// The ids are the type's own constants, so the cases keep holding if their byte values
		/// change.
		/// </summary>
		[Theory]
		[InlineData(DownloadStatusExt.CreatedDownloadStatusId, DownloadStatus.Created)]
		[InlineData(DownloadStatusExt.InProgressDownloadStatusId, DownloadStatus.InProgress)]
		[InlineData(DownloadStatusExt.CompleteDownloadStatusId, DownloadStatus.Completed)]
		[InlineData(DownloadStatusExt.ErrorDownloadStatusId, DownloadStatus.Error)]
		public void DownloadStatusId_MapsToStatus(byte id, DownloadStatus expected)
		{
			Assert.Equal(expected, DownloadStatusExt.GetDownloadStatus(id));
		}

		[Fact]
		public void DownloadStatusId_CancelledMapsToCanceled()
		{
			// The cancel id is checked on its own and maps to DownloadStatus.Canceled.
			Assert.Equal(DownloadStatus.Canceled, DownloadStatusExt.GetDownloadStatus(DownloadStatusExt.CanecelDownloadStatusId));
		}
	}
}
