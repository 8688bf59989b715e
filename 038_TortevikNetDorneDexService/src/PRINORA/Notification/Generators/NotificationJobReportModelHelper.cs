/*
 * Gathers the data a job notification needs and flattens it into a NotificationJobReportModel of
 * display strings. Create first loads the run's backup record, then the job's stored data, then
 * the run's error log records. Where the end info carries no job id, the backup record supplies
 * one. BuildJobReportModel merges these with the end info, picking a fallback source for each
 * field and formatting dates in the local zone and current culture. A missing service context,
 * backup id or record yields null or empty inputs, so the affected fields come out as empty
 * strings instead of failing.
 */
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools.Parser;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators
{
	internal static class NotificationJobReportModelHelper
	{
		public static NotificationJobReportModel Create(ServiceContext serviceContext, JobEndInfo endInfo)
		{
			JobBackupRecord backupInfo = LoadBackupInfo(serviceContext, endInfo);
			JobDataInfo jobDataInfo = LoadJobDataInfo(serviceContext, endInfo, backupInfo);
			JobLogRecord[] errorRecords = LoadErrorRecords(serviceContext, endInfo);

			return BuildJobReportModel(jobDataInfo, backupInfo, endInfo, errorRecords);
		}

		private static NotificationJobReportModel BuildJobReportModel(
			JobDataInfo jobDataInfo,
			JobBackupRecord backupInfo,
			JobEndInfo endInfo,
			JobLogRecord[] errorRecords)
		{
			// Without job data the cast value 1 is used. GetJobTypeLabel maps anything other than
			// Maintenance or Restore to "Backup job".
			JobType jobType = (JobType)(jobDataInfo?.JobType ?? 1);
			// The name comes from the stored job data first, then from the end info, then from the
			// literal "Unknown job".
			string jobName = string.IsNullOrWhiteSpace(jobDataInfo?.JobName)
				? string.IsNullOrWhiteSpace(endInfo?.JobName) ? "Unknown job" : endInfo.JobName
				: jobDataInfo.JobName;

			DateTime? startedAt = backupInfo?.StartTime ?? (DateTime?)null;
			// Finish time prefers the backup record's end time and falls back to the end info's
			// EndAt. Start time has no fallback and stays empty when there is no backup record.
			DateTime? finishedAt = (DateTime?)(backupInfo?.EndTime ?? (DateTime?)endInfo?.EndAt);
			string backupType = backupInfo == null ? string.Empty : backupInfo.BackupType.GetTypeName();
			string archiveSize = backupInfo == null ? string.Empty : global::Net.Tortevik.DorneDex.Tools.DataTools.GetDataSize(backupInfo.ArchiveSize);

			// NextScheduledBackup2 is preferred. NextScheduledBackup is used only when the former
			// gives no time, and then both time and type come from it so the two stay paired.
			DateTime? nextStartAt = endInfo?.NextScheduledBackup2?.BackupTime;
			char? nextBackupType = endInfo?.NextScheduledBackup2?.BackupType;
			if (!nextStartAt.HasValue && endInfo?.NextScheduledBackup != null)
			{
				nextStartAt = endInfo.NextScheduledBackup.BackupTime;
				nextBackupType = endInfo.NextScheduledBackup.BackupType;
			}

			List<NotificationJobReportErrorLineModel> errorLines = (errorRecords ?? Array.Empty<JobLogRecord>())
				.Select(record => new NotificationJobReportErrorLineModel
				{
					Time = FormatTime(record.TimeStamp),
					Text = ConvertToMarkdown(record.MessageText)
				})
				.ToList();

			// Success is read from the end info first, then from the backup record, and is false
			// when neither has it. FirstError is the first error line whose "time: text" form is
			// not blank.
			return new NotificationJobReportModel
			{
				IsSuccess = endInfo?.IsSuccess ?? backupInfo?.IsSuccess ?? false,
				JobTypeLabel = GetJobTypeLabel(jobType),
				JobName = jobName,
				Server = Environment.MachineName,
				StartedAt = startedAt.HasValue ? FormatDateTime(startedAt.Value) : string.Empty,
				FinishedAt = finishedAt.HasValue ? FormatDateTime(finishedAt.Value) : string.Empty,
				TimeZoneLabel = GetTimeZoneLabel(),
				BackupType = backupType,
				ArchiveSize = archiveSize,
				NextStartAt = nextStartAt.HasValue ? FormatDateTime(nextStartAt.Value) : string.Empty,
				NextBackupType = nextBackupType.HasValue ? nextBackupType.Value.GetTypeName() : string.Empty,
				ObjectsSummary = GetObjectsSummaryLine(backupInfo),
				FirstError = errorLines
					.Select(line => string.IsNullOrWhiteSpace(line?.Time)
						? line?.Text
						: line.Time + ": " + line.Text)
					.FirstOrDefault(line => !string.IsNullOrWhiteSpace(line)) ?? string.Empty,
				ErrorLines = errorLines
			};
		}

		private static JobBackupRecord LoadBackupInfo(ServiceContext serviceContext, JobEndInfo endInfo)
		{
			// Both a service context and a LocalBackupId are required. Without them the report has
			// no start time, backup type, archive size or object count.
			if (serviceContext == null || endInfo?.LocalBackupId == null)
				return null;

			using (RoutinesDatabaseHandler dbHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
				return dbHandler.LoadJobBackupRecord(endInfo.JobId, endInfo.LocalBackupId.Value, true, int.MaxValue);
		}

		private static JobDataInfo LoadJobDataInfo(ServiceContext serviceContext, JobEndInfo endInfo, JobBackupRecord backupInfo)
		{
			if (serviceContext == null)
				return null;

			var jobId = endInfo?.JobId;
			// A job id rebuilt from the backup record's local and global ids lets the job data be
			// found when the end info has none.
			if (jobId == null && backupInfo != null)
				jobId = new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(backupInfo.LocalId, backupInfo.GlobalId);
			if (jobId == null)
				return null;

			using (ContextDatabaseHandler dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
				return dbHandler.Jobs.LoadJobDataInfo(jobId, false);
		}

		private static JobLogRecord[] LoadErrorRecords(ServiceContext serviceContext, JobEndInfo endInfo)
		{
			if (serviceContext == null || endInfo?.LocalBackupId == null)
				return Array.Empty<JobLogRecord>();

			bool allowKnowleadgeBaseUrl = serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.AllowKnowleadgeBaseUrl;
			// Records are requested with the error message type and filtered again on MessageType
			// after ToDesktopData, so only errors reach the report. The license flag read above is
			// passed to each conversion.
			using (RoutinesDatabaseHandler dbHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
				return dbHandler
					.LoadJobBackupLogRecords(endInfo.LocalBackupId.Value, true, null, int.MaxValue, null, (byte)MessageType.Error)
					.Select(record => record.ToDesktopData(allowKnowleadgeBaseUrl))
					.Where(record => record.MessageType == MessageType.Error)
					.ToArray();
		}

		private static string GetJobTypeLabel(JobType jobType)
		{
			switch (jobType)
			{
				case JobType.Maintenance:
					return "Maintenance job";
				case JobType.Restore:
					return "Restore job";
				default:
					return "Backup job";
			}
		}

		private static string GetObjectsSummaryLine(JobBackupRecord backupInfo)
		{
			// Counts each successful object once by name, preferring FullObjectName over
			// ObjectName and ignoring case. For example, two successful records named "Disk C" and
			// "disk c" count as 1. No records, or a count of zero, gives an empty string instead
			// of "0".
			int totalObjects = backupInfo?.BackupObjectResultRecords?
				.Where(record => record.IsSuccess)
				.Select(record => string.IsNullOrWhiteSpace(record.FullObjectName) ? record.ObjectName : record.FullObjectName)
				.Where(name => !string.IsNullOrWhiteSpace(name))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.Count() ?? 0;

			return totalObjects <= 0 ? string.Empty : totalObjects.ToString(CultureInfo.InvariantCulture);
		}

		private static string ConvertToMarkdown(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return string.Empty;

			// Each link found by ReplacePrinoraUri becomes Markdown [text](uri), or the bare uri
			// when its text is blank. Every double quote is then stripped from the whole result,
			// link parts included.
			return ParserHelper.ReplacePrinoraUri(value, (uri, text) =>
				{
					return string.IsNullOrWhiteSpace(text)
						? uri
						: "[" + text + "](" + uri + ")";
				})
				.Replace("\"", "");
		}

		private static string GetTimeZoneLabel()
		{
			return TimeZoneInfo.Local.DisplayName;
		}

		private static string FormatDateTime(DateTime value)
		{
			// ToLocalTime treats a Utc or Unspecified value as UTC and leaves a Local value
			// unchanged. The result is formatted with the current culture's general date and time
			// pattern.
			return value.ToLocalTime().ToString(CultureInfo.CurrentCulture);
		}

		private static string FormatTime(DateTime value)
		{
			// "T" is the current culture's long time pattern, so error times show the time of day
			// without the date.
			return value.ToLocalTime().ToString("T", CultureInfo.CurrentCulture);
		}
	}
}
