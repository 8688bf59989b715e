/*
 * Static helpers for the case where the same job is already running or has just run. FindDuplexJob
 * looks up a running command-line process for a job. HandleDuplexJob decides from the backup type
 * and run mode whether the duplicate is an error or only a warning. CheckPreviosExecution rejects
 * a differential or transaction-log backup whose last start fell in the current minute. Both
 * checks return false only with an error set, and they restrict only Diff and LogTran backups.
 */
using System;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Utils;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Shell.Helpers
{
    internal static class DuplexJobHelper
    {
        #region	Internal methods

        internal static (string ProcessId, ICommandProcess DuplexProcess) FindDuplexJob(JobId jobId)
        {
            // Matches only CLI-process entries that run a job and have a non-null JobId equal to
            // the given one, compared with object.Equals.
            var result = ServiceProcess.FirstOrDefault(x =>
                x.ProcessAction == ProcessAction.RunJob && x.ProcessType == ProcessType.CliProcess &&
                x.JobId != null && Equals(x.JobId, jobId));

            // With no match, the default tuple is returned, so ProcessId and DuplexProcess are
            // both null. HandleDuplexJob needs a non-null DuplexProcess because its first log line
            // dereferences it.
            return (result != null)
                ? (ProcessId: result.Item1, DuplexProcess: result.Item2)
                : default;
        }

        internal static bool HandleDuplexJob(ServiceContext serviceContext, RunMode runMode, JobId jobId, DbSqlBackupType backupType, (string ProcessId, ICommandProcess DuplexProcess) jobDuplexProcess, out DorneDexException error)
        {
            const string methodName = nameof(HandleDuplexJob);
            var logger = Log;

            logger.Debug("{0}. ProcessId: \"{1}\"; JobId: \"{2}\"; BackupType: \"{3}\"; BackupId: \"{4}\"; LocalBackupId: \"{5}\"; CreatedAt: \"{6}\"",
                methodName, jobDuplexProcess.ProcessId, jobDuplexProcess.DuplexProcess.JobId, backupType, jobDuplexProcess.DuplexProcess.BackupId, jobDuplexProcess.DuplexProcess.LocalBackupId, jobDuplexProcess.DuplexProcess.CreatedAt);

            bool result;

            try
            {
                // Any other backup type falls to the final branch and is allowed.
                if (backupType.BackupType == SqlBackupType.Diff || backupType.BackupType == SqlBackupType.LogTran)
                {
                    // A manual run is refused with error 2004, quoting when the running process
                    // was created.
                    if (runMode == RunMode.Manually)
                    {
                        logger.Debug("{0}. Tracing failed job execution...", methodName);
                        error = new DorneDexException(
                            MessageResource.CreateJobExceptionInfo(2004, 60),
                            string.Format(Strings.Ws_JobAlreadyRunningError1, jobDuplexProcess.DuplexProcess.CreatedAt));

                        result = false;
                    }
                    else
                    {
                        // A non-manual run is still allowed. The conflict is only reported: as a
                        // warning in the event log, or in the log file when the job is missing
                        // from the local database.
                        var job = serviceContext.JobTraceSerivce.GetJobShortInfo(jobId);

                        if (job == null)
                        {
                            logger.Warn("{0}. Job information not found in the local database. JobId: \"{1}\"", methodName, jobId);
                        }
                        else
                        {
                            logger.Debug("{0}. Writting warning message into Windows Event Log... JobId: \"{1}\"", methodName, job.Id);
                            // The exception object is built only to write the warning; it is
                            // neither thrown nor returned.
                            new DorneDexException(MessageResource.CreateJobExceptionInfo(2005, 60),
                                string.Format(Strings.Ws_JobScheduleAlreadyRunningError2, job.Name, jobDuplexProcess.DuplexProcess.CreatedAt)).WriteWarningToEventLog(1002, null);
                        }

                        result = true;
                        error = null;
                    }
                }
                else
                {
                    error = null;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\"", methodName, result);
            return result;
        }
        
        internal static bool CheckPreviosExecution(ServiceContext serviceContext, JobId jobId, DbSqlBackupType backupType, out DorneDexException error)
        {
            const string methodName = nameof(CheckPreviosExecution);
            var logger = Log;

            logger.Debug<string, JobId, DbSqlBackupType>("{0}. JobId: \"{1}\"; BackupType: \"{2}\"", methodName, jobId, backupType);
            bool result;

            try
            {
                if (backupType.BackupType == SqlBackupType.Diff || backupType.BackupType == SqlBackupType.LogTran)
                {
                    // Takes the latest non-null start date among the job's last backups. If there
                    // is none, FirstOrDefault yields default(DateTime) and the check passes.
                    var handler = new LastJobBackupHandler(new RoutinesDatabaseHandler(serviceContext.Handler));
                    var lastLogInfo = handler.LoadLastBackupStartInfos(jobId).Where(x => x.StartDate != null).Select(x => x.StartDate.Value).OrderByDescending(x => x).FirstOrDefault();

                    if (lastLogInfo != default(DateTime))
                    {
                        var now = DateTime.Now;

                        // Compares calendar fields down to the minute against local now, not a
                        // 60-second span. Example: a last start of 14:05:02 with now at 14:05:58
                        // is rejected, while 14:05:59 with now at 14:06:01 is allowed.
                        if (now.Year == lastLogInfo.Year && now.Month == lastLogInfo.Month && now.Day == lastLogInfo.Day && now.Hour == lastLogInfo.Hour && now.Minute == lastLogInfo.Minute)
                        {
                            var job = serviceContext.JobTraceSerivce.GetJobShortInfo(jobId);
                            // The job name from the trace service fills the message, and the error
                            // is returned, not thrown.
                            error = new DorneDexException(MessageResource.CreateJobExceptionInfo(2005, 60), string.Format(Strings.Ws_PreviosJobLessOneMinError1, job.Name));

                            result = false;
                        }
                        else
                        {
                            error = null;
                            result = true;
                        }
                    }
                    else
                    {
                        error = null;
                        result = true;
                    }
                }
                else
                {
                    error = null;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\"", methodName, result);
            return result;
        }

        #endregion	

        #region Internal properties

        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
