/*
 * Handles the messages that save, delete, run or cancel a job, and reports each outcome as a
 * result object instead of throwing. Save, delete and run follow the same steps. They parse the
 * payload into job data and call SyncOfLocalDb with it and the service context. They then build a
 * JobActionResultDataInfo from the job's id, name, server type and credentials id before trying
 * the work, so a failed result still names the job. Save and delete use a ContextDatabaseHandler
 * over context.Handler and write event-log entries. Run hands the job to AppLauncher, and cancel
 * closes matching service processes.
 */
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Shell;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Transit;
using Net.Tortevik.DorneDex.Tools;
using System;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using DorneDex.Destination.Provider.Data;

namespace Tortevik.Net.DorneDex.Service.Handling
{
    static class JobActions
    {
        internal static object SaveJob(IMessage message, ServiceContext context)
        {
            var jobDataInfo = Ext.SyncToGlobalDb.ToServiceData(JobWebDataInfo.CreateInstance(message.Data));

            Ext.SyncToGlobalDb.SyncOfLocalDb(jobDataInfo, context); // Force sync databases before save job.

            // The result is built before the try block so the catch can fill in the failure on the
            // same object.
            var result = new JobActionResultDataInfo { JobInfo = new JobShortDataInfo { JobId = jobDataInfo.JobId, JobName = jobDataInfo.JobName, ServerType = jobDataInfo.ServerType, JobCredentialsId = jobDataInfo.JobCredentialsId } };
            var eventLog = new SystemEventLog(true);

            // Event 100 is written before the save is attempted, so it appears whether or not the
            // save succeeds.
            eventLog.WriteInformation(100, string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_EventLogJobSaveMessage, result.JobInfo.JobName));

            try
            {
                using (var db = new ContextDatabaseHandler(context.Handler))
                {
                    // EncryptData returns the data to store and also hands back jobInfo through
                    // its out parameter. The next line reads jobInfo's Id and backup settings from
                    // it.
                    db.Jobs.SaveJob(jobDataInfo.EncryptData(out var jobInfo));
                    
                    // This runs only after SaveJob returned, inside the same database handler. If
                    // the save throws, this cleanup is skipped.
                    db.ObjectBackup.CleanupJobDatabases(jobInfo.Id, jobInfo.DatabaseBackupInfo.GetDatabasesForBackup());
                }

                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The caller gets the exception and its full message
                // in the result, and error event 1 is logged with the job name.
                result.IsSuccess = false;
                result.Error = ex;
                result.Message = ex.GetFullMessage();
                eventLog.WriteError(1, string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_EventLogJobSaveError, result.JobInfo.JobName) + Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
            }

            return result;
        }

        internal static object DeleteJob(IMessage message, ServiceContext context)
        {
            var jobDataInfo = Ext.SyncToGlobalDb.ToServiceData(JobShortWebDataInfo.CreateInstance(message.Data));
            Ext.SyncToGlobalDb.SyncOfLocalDb(jobDataInfo, context); // Force sync databases before delete job.

            var result = new JobActionResultDataInfo { JobInfo = new JobShortDataInfo { JobId = jobDataInfo.JobId, JobName = jobDataInfo.JobName, ServerType = jobDataInfo.ServerType, JobCredentialsId = jobDataInfo.JobCredentialsId } };
            var eventLog = new SystemEventLog(true);

            // Event 101 marks the start of a delete, logged before the database call.
            eventLog.WriteInformation(101, string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_EventLogDeleteJobMessage, jobDataInfo.JobName));            
            
            try
            {
                using (var db = new ContextDatabaseHandler(context.Handler))
                {
                    // Only the job id is needed to delete. The other parsed fields serve the
                    // result and the log text.
                    db.Jobs.DeleteJob(jobDataInfo.JobId);
                }

                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Error = ex;
                result.Message = ex.GetFullMessage();

                eventLog.WriteError(1, string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Ws_EventLogJobDeleteError, jobDataInfo.JobName) + Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
            }

            return result;
        }

        internal static object RunJob(IMessage message, ServiceContext context)
        {
            var jobDataInfo = Ext.SyncToGlobalDb.ToServiceData(JobRunWebDataInfo.CreateInstance(message.Data));
            Ext.SyncToGlobalDb.SyncOfLocalDb(jobDataInfo, context); // Force sync databases before run job.

            var result = new JobActionResultDataInfo { JobInfo = new JobShortDataInfo { JobId = jobDataInfo.JobId, JobName = jobDataInfo.JobName, ServerType = jobDataInfo.ServerType, JobCredentialsId = jobDataInfo.JobCredentialsId } };

            try
            {
                // The run is started as RunMode.Manually with the requested backup type, the
                // database selection and the incoming message id. CancelJob can match processes by
                // a MessageId.
                AppLauncher.RunJob(context, jobDataInfo.JobId, RunMode.Manually, new DbSqlBackupType(jobDataInfo.BackupType), jobDataInfo.SpecifiedDatabases, jobDataInfo.SpecifiedDatabasesOnly, messageId: message.MessageId);

                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                // Unlike save and delete, a failed run writes no event-log entry. It only fills
                // the result.
                result.IsSuccess = false;
                result.Error = ex;
                result.Message = ex.GetFullMessage();
            }

            return result;
        }

        internal static object CancelJob(IMessage message, ServiceContext context)
        {
            // Cancelling skips the database sync and parses its own payload type.
            var dataInfo = JobCancelDataInfo.CreateInstance(message.Data);
            var result = new DataActionResult();

            try
            {
                // A process matches when both sides have a BackupId and the two are equal, or both
                // have a MessageId and the two are equal. A request with BackupId 5 and no
                // MessageId closes only processes whose BackupId is 5. A request with neither
                // closes nothing.
                ServiceProcess.CloseProcesses(x => (dataInfo.BackupId.HasValue && x.BackupId.HasValue && dataInfo.BackupId.Value == x.BackupId.Value) || (dataInfo.MessageId.HasValue && x.MessageId.HasValue && dataInfo.MessageId.Value == x.MessageId.Value), ProcessCloseCode.ProcessCancel);

                // Success is reported even when no process matched the predicate.
                result.IsSuccess = true;
                result.Error = null;
                result.Message = null;
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Error = ex;
                result.Message = ex.GetFullMessage();
            }

            return result;
        }

        /// <summary>
        /// Converts the job data to an IJobInfo and back, using one XDataSerializer for both
        /// conversions. The serializer is disposed when the using block ends, after the round trip.
        /// The IJobInfo produced on the way is returned through the out parameter.
        /// </summary>
        public static JobDataInfo EncryptData(this JobDataInfo dataInfo, out IJobInfo jobInfo)
        {
            using (var serializer = new XDataSerializer(true))
            {
                jobInfo = dataInfo.ToJobInfo(dataInfo.ServerType, serializer, true);

                // The job info carries no server type: the stored job keeps the one it came with.
                var result = jobInfo.ToDataInfo(dataInfo.JobCredentialsId, serializer);
                result.ServerType = dataInfo.ServerType;
                return result;
            }
        }
    }
}
