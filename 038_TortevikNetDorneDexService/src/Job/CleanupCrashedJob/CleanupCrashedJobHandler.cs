/*
 * At a point after service start, finds backups the database still marks as running but whose job
 * has no live process, and closes each one as failed. For each such backup, Cleanup writes an
 * error log entry, reports the job as failed to the desktop callback, and records a failed job
 * end. It then hands off to SendEmails and SendWebLog. All steps reach the database through the
 * same serviceContext.Handler. The error entry and the job end share one timestamp, taken from the
 * backup's last job log.
 */
using System;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.Client.Common;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Tools.Parser;
using NLog;
using JobInfo = Tortevik.NET.DorneDex.Job.Sql.Impl.JobInfo;
using ScheduleInfo = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;

namespace Tortevik.Net.DorneDex.Service.Job.CleanupCrashedJob
{
	public static class CleanupCrashedJobHandler
	{
		/// <summary>
		/// Twenty seconds expressed in milliseconds (20 * 1000 = 20000); the value is not read
		/// anywhere in this class.
		/// </summary>
		public const int DeleayAfterStart = 20 * 1000;

		/// <summary>
		/// A failure while handling one backup is logged and the loop moves on to the next.
		/// Failures outside that per-backup block, such as loading the list, are logged and
		/// rethrown.
		/// </summary>
		public static void Cleanup(ServiceContext serviceContext)
		{
			Logger log = Log;
			log.Debug("Cleanup");
			try
			{
				using (var routinesDatabaseHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
				{
					// Asks only for backups whose stored state is still running.
					var backupItems = routinesDatabaseHandler.GetBackupItems(new BackupListRequest
					{
						IsRun = true
					});
					foreach (var runningBackup in backupItems)
					{
						var jobId = new JobId(runningBackup.JobId);
						// A backup recorded as running but with no process for its job means that
						// process ended without finishing the backup.
						if (!serviceContext.ServiceProcess.ExistProcess(jobId))
						{
							// Running backups without a local id are passed over without any log
							// entry.
							if (runningBackup.LocalBackupId.HasValue)
							{
								log.Debug("{0}. Find crashed backup. Backup id: {1}. Run cleanup.", "Cleanup", runningBackup.LocalBackupId);

								try
								{
									// Falls back to the current UTC time when the backup has no
									// job log entries. The same value stamps both the error entry
									// and the job end.
									DateTime lastJobLog = routinesDatabaseHandler.GetLastJobLogTime(runningBackup.LocalBackupId.Value) ?? DateTime.UtcNow;
									routinesDatabaseHandler.TraceBackupLog(new BackupLogInfo
									{
										BackupId = runningBackup.LocalBackupId,
										LocalBackupId = runningBackup.LocalBackupId,
										BackupLogKey = StringTools.GenerateRandomString(),
										CreatedAt = lastJobLog,
										Severity = Severity.Error,
										ActionType = Strings.Ws_BackupJobUnexpectedClosedError
									}, true);
									log.Debug("{0}. Update status of job", "Cleanup");
									serviceContext.DesktopCallback.UpdateJobStatus(jobId.LocalId, global::PRINORA.Channel.Contract.DataContract.Enum.JobStatus.Fail, null);
									// The job ends with zero sizes and an empty name because the
									// crashed run produced no result.
									routinesDatabaseHandler.TraceEndJob(new JobEndInfo
									{
										IsSuccess = false,
										ArchiveSize = 0,
										BackupId = runningBackup.LocalBackupId,
										BackupKey = runningBackup.BackupKey,
										JobId = jobId,
										Size = 0,
										JobName = string.Empty,
										Status = BackupStatus.Failed,
										EndAt = lastJobLog,
										LocalBackupId = runningBackup.LocalBackupId
									});

									// Both calls sit inside the per-backup try. If SendEmails
									// throws, SendWebLog is skipped for that backup.
									SendEmails(serviceContext, jobId, runningBackup, lastJobLog);
									SendWebLog(serviceContext, jobId, runningBackup);
								}
								catch (Exception ex)
								{
									log.Error(ex, "{0}. Error cleanup.", "Cleanup");
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "{0}. Error of clenaup crashed backup.", "Cleanup");
				throw;
			}
			log.Debug("{0}. Return", "Cleanup");
		}

		/// <summary>
		/// Acts only when the job's configuration has IsPublishWebLog set to true and the backup
		/// has a local id.
		/// </summary>
		private static void SendWebLog(ServiceContext serviceContext, JobId jobId, BackupItemInfo runningBackup)
		{
			using (var handlerContext = new ContextDatabaseHandler(serviceContext.Handler))
			{
				var jobData = handlerContext.Jobs.LoadJobDataInfo(jobId, false);
				// The "as" cast yields null when the conversion returns some other type, and then
				// nothing is changed.
				var job = jobData.ToJobInfo<ScheduleInfo>(() => new JobInfo(), false) as JobInfo;
				if (job != null)
				{
					if (job.IsPublishWebLog.HasValue
						&& job.IsPublishWebLog.Value
						&& runningBackup.LocalBackupId.HasValue)
					{
						using (var routinesDatabaseHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
						{
							// Only a web report still waiting to be sent is switched to failed;
							// any other state stays as it is.
							if (runningBackup.WebLogState == WebLogState.NeedToSend)
							{
								routinesDatabaseHandler.SetBackupWebLogFailedState(runningBackup.LocalBackupId.Value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The earliest upcoming scheduled run is passed into the report. FirstOrDefault leaves it
		/// as default when the scheduler has no future runs.
		/// </summary>
		private static void SendEmails(ServiceContext serviceContext, JobId jobId, BackupItemInfo runningBackup, DateTime lastJobTime)
		{
			Logger log = Log;
			log.Debug("SendEmails");
			var nextJobExecutionList =
				BackupJob.GetNextJobExecutionList(serviceContext.Scheduler.Scheduler, jobId)
				.OrderBy(info => info.BackupTime)
				.FirstOrDefault();

			using (var handlerContext = new ContextDatabaseHandler(serviceContext.Handler))
			{
				var jobData = handlerContext.Jobs.LoadJobDataInfo(jobId, false);
				var job = jobData.ToJobInfo<ScheduleInfo>(() => new JobInfo(), false) as JobInfo;
				// Recipients come from the failure mail address list, and only when email
				// reporting is enabled for the job.
				if (job != null && job.EmailInfo.Enabled)
				{
					foreach (SendEmailResultInfo emailResultInfo in EmailHandler.SendReportEmail(serviceContext, jobId, runningBackup.LocalBackupId.Value, nextJobExecutionList, ParserHelper.ParseEmailAddresses(job.EmailInfo.FailureMail.AddressTo)))
					{
						// Each failed send marked as retryable queues that address for a later
						// retry. Failed sends not marked retryable are dropped.
						if (!emailResultInfo.IsSuccess && emailResultInfo.IsRetry)
						{
							using (var routinesDatabaseHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
							{
								routinesDatabaseHandler.AddRetryEmail(runningBackup.LocalBackupId.Value, emailResultInfo.EmailTo);
							}
						}
					}
				}
			}
			log.Debug("{0}. Return", "SendEmails");
		}

		/// <summary>
		/// Looks up the logger again on every access instead of caching it in a field.
		/// </summary>
		private static Logger Log
		{
			get
			{
				return NLog.LogManager.GetCurrentClassLogger();
			}
		}
	}
}
