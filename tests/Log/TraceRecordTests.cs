using System;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Trace.Ext;
using Xunit;
using CoreSeverity = Net.Tortevik.DorneDex.Log.Core.Severity;
using TraceSeverity = Net.Tortevik.DorneDex.Log.Trace.Severity;

namespace Tests.Log
{
	/// <summary>How the job's log records become the records the trace service keeps.</summary>
	public class TraceRecordTests
	{
		/// <summary>
		/// Core and trace severities are separate enums; the conversion keeps the same-named member
		/// for each case here.
		/// </summary>
		[Theory]
		[InlineData(CoreSeverity.Debug, TraceSeverity.Debug)]
		[InlineData(CoreSeverity.Warning, TraceSeverity.Warning)]
		[InlineData(CoreSeverity.Error, TraceSeverity.Error)]
		public void LogRecord_KeepsKeyFlagsAndSeverityForTheTraceService(CoreSeverity severity, TraceSeverity expected)
		{
			var at = new DateTime(2024, 3, 5, 7, 4, 9, DateTimeKind.Utc);
			var record = new LogRecord(at, severity, "Job_Start5",
				new[] { new LogParameter("JobName", "nightly", "more") }, "key-1", isForced: true, isDynamic: true);

			// backupId is nullable and stays null, while the local ids come back as nullable
			// values that are set.
			var info = record.ToServiceInfo(localJobId: 3, localBackupId: 40, backupId: null);

			Assert.Equal(expected, info.Severity);
			// LocalBackupId is compared as long, so the int 40 passed in is widened.
			Assert.Equal((3, 40L, (long?)null), (info.LocalJobId.Value, info.LocalBackupId.Value, info.BackupId));
			// CreatedAt keeps the record's own timestamp, not the time of the conversion.
			Assert.Equal(("Job_Start5", "key-1", at), (info.ActionType, info.BackupLogKey, info.CreatedAt.Value));
			Assert.True(info.IsForced && info.IsDynamic);
			var p = Assert.Single(info.Parameters);
			Assert.Equal(("JobName", "nightly", "more"), (p.Name, p.Value, p.AdditionalInfo));
		}

		[Fact]
		public void LogRecordWithoutParameters_HasNoParameterList()
		{
			// A null parameter array gives a null list on the service record, not an empty one.
			var record = new LogRecord(CoreSeverity.Info, "Job_Done", null, "k", false);

			Assert.Null(record.ToServiceInfo(1, 2, 3).Parameters);
		}

		/// <summary>
		/// A stored status byte maps to its BackupStatus; a missing one gives Unknown rather than
		/// throwing.
		/// </summary>
		[Theory]
		[InlineData((byte)3, BackupStatus.Failed)]
		[InlineData(null, BackupStatus.Unknown)]
		public void StoredBackupHeader_GivesTheJobEndOfThatBackup(byte? storedStatus, BackupStatus expected)
		{
			var header = new JobBackupHeaderRecord
			{
				LocalBackupId = 40, BackupId = 900, LocalId = 3, GlobalId = 77, IsSuccess = false,
				Size = 10, ArchiveSize = 4, EndTime = new DateTime(2024, 1, 1), BackupStatus = storedStatus
			};

			// With no stored status the result is Unknown even though IsSuccess is false, so the
			// flag does not fill in the status.
			var end = header.CreateJobEndInfo();

			Assert.Equal(expected, end.Status);
			// The end record's job id is built from the header's LocalId and GlobalId.
			Assert.Equal((3, 77), (end.JobId.LocalId, end.JobId.GlobalId));
			Assert.Equal((40L, (long?)900, 10L, 4L), (end.LocalBackupId, end.BackupId, end.Size, end.ArchiveSize));
		}
	}
}
