/*
 * Runs one backup job from the command line and reports how it ended. CheckStartArgs first fills
 * in whichever of the job id or job name is missing. RunJob then loads the job's data and the
 * server's plan-violation data over local service channels. It deletes the job locally and stops
 * if the job belongs to another agent or was deleted on the server, and reloads the settings if
 * the versions differ. Finally it builds and runs the job, mirroring its log to the console and
 * cancelling it on close requests, and reports the result to the console, the system event log and
 * the process exit code.
 */
using NLog;

using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Cli.Business.Factories;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Severity = Net.Tortevik.DorneDex.Log.Core.Severity;
using Net.Tortevik.DorneDex.Log.Core.Ext;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using System;


namespace Net.Tortevik.DorneDex.Job.Cli.Business
{
    internal static class JobCommands
    {
        /// <summary>
        /// A new logger is looked up on each access, so each method reads it once into a local.
        /// </summary>
        private static NLog.Logger Logger { get { return LogManager.GetCurrentClassLogger(); } }

        public static void RunJob(CommandProcess commandProcess, JobStartArgs jobStartArgs,
            RunMode runMode, SqlBackupType backupType, string[] specifiedDatabases, bool specifiedDatabasesOnly,
            bool isSendLogs, long? messageId, string prinoraKey)
        {
            var logger = Logger;
            logger.Debug("{0}. Begin. JobId: \"{1}\".", nameof(RunJob), jobStartArgs.JobId);

            // This must run first: when only a name was given, the JobId used by every call below
            // is filled in here.
            jobStartArgs = CheckStartArgs(jobStartArgs);

            var jobDataInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetJobDataInfo(jobStartArgs.JobId, true, false))
                ?? throw new InvalidOperationException(string.Format(Strings.Cli_JobNotFoundError1, jobStartArgs.JobId));
            // A failed settings reload does not stop the run; the error is kept here and written
            // into the job's own log once the job initializes.
            Exception jobVersionSyncError = null;

            var runInfo = new JobRunInfo(runMode
                , new DbSqlBackupType(backupType), specifiedDatabases, specifiedDatabasesOnly
                , isSendLogs, messageId, prinoraKey
                );
            // Mirrors every job log record to the console with a timestamp; Error records go to
            // stderr and all others go to stdout.
            runInfo.Logger.OnLog += (sender, args) =>
            {
                var text = args.Record.GetMessageText();
                if (args.Record.Severity == Severity.Error)
                    Console.Error.WriteLine($"{DateTime.Now:G} {text}");
                else
                    Console.WriteLine($"{DateTime.Now:G} {text}");
            };

            var jobPlanViolationInfo = LocalChannels.CreateJobTraceChannelFactory()
                .UsingF(f => f.GetJobPlanViolations(jobStartArgs.JobId));

            // If no violation info came back, all three values stay null and none of the checks
            // below applies.
            var remoteClientId = jobPlanViolationInfo?.JobPlanViolations?.GetAgentId();
            var remoteJobVersion = jobPlanViolationInfo?.JobPlanViolations?.GetJobVersion();
            var remoteJobDeleteDate = jobPlanViolationInfo?.JobPlanViolations?.GetJobDeleteDate();
            logger.Debug("{0}. The job remote info. JobId: \"{1}\"; ClientId: \"{2}\"; JobVersion: \"{3}\"; JobDateDeleteAt: \"{4}\"; ForbiddenDetails: \"{5}\".",
                nameof(RunJob), jobStartArgs.JobId, remoteClientId, remoteJobVersion, remoteJobDeleteDate, jobPlanViolationInfo?.ForbiddenDetails);

            // The job is removed only when both agent ids are known and differ; if the local id
            // cannot be read, the run goes on.
            if (remoteClientId != null)
            {
                var localAgentId = Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory().UsingF(f => f.GetAgentIdentificator());
                logger.Debug("{0}. The current ClientId: \"{1}\".", nameof(RunJob), localAgentId?.AgentId);
                if (localAgentId != null && localAgentId.AgentId != remoteClientId)
                {
                    var message = "{0}. The job is related to another server. Deleding the job... ThisAgentId: \"{1}\"; RemoteAgentId: \"{2}\".";
                    Console.Error.WriteLine(message, nameof(RunJob), localAgentId.AgentId, remoteClientId);
                    logger.Warn(message, nameof(RunJob), localAgentId.AgentId, remoteClientId);
                    LocalChannels.CreateJobTraceChannelFactory().UsingA(f => f.DeleteJob(jobStartArgs.JobId));
                    return;
                }
            }
            // A server-side delete date wins over any version difference: the job is removed
            // locally and never run.
            if (remoteJobDeleteDate != null)
            {
                var message = "{0}. The job is deleted on server. Deleding the job... DeletedAt: \"{1}\".";
                Console.Error.WriteLine(message, nameof(RunJob), remoteJobDeleteDate);
                logger.Warn(message, nameof(RunJob), remoteJobDeleteDate);
                LocalChannels.CreateJobTraceChannelFactory().UsingA(f => f.DeleteJob(jobStartArgs.JobId));
                logger.Debug("{0}. Return.", nameof(RunJob));
                return;
            }

            // Settings are reloaded only when the server reports a version that differs from the
            // local one. If the reload throws, the earlier jobDataInfo is used.
            if (remoteJobVersion != null && remoteJobVersion != jobDataInfo.JobVersion)
            {
                try
                {
                    logger.Debug("{0}. Reloading the job settings... LocalJobVersion: \"{1}\"; RemoteJobVersion: \"{2}\".",
                        nameof(RunJob), jobDataInfo.JobVersion, remoteJobVersion);
                    jobDataInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetJobDataInfo(jobStartArgs.JobId, false, true));
                }
                catch (Exception error)
                {
                    const string message = "{0}. Failed to reload the job settings.";
                    Console.Error.WriteLine($"{message}. Error: {{1}}", nameof(RunJob), error);
                    logger.Error(error, message, nameof(RunJob));
                    jobVersionSyncError = error;
                }
            }

            Exception error2;
            // A conversion problem is returned in error2 rather than thrown, so a job object can
            // still be built and the problem raised later inside the run.
            var jobInfo = jobDataInfo.ToJobInfo<ScheduleInfo>(() => JobInfoFactory.CreateJobInfo(jobDataInfo.ServerType), out error2, true);
            // The web-log flag falls back in order: the job's own setting, then the service
            // default, then true.
            runInfo.IsSendWebLog = jobInfo.IsPublishWebLog ?? LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetWebLogDefaultValue()) ?? true;

            var localEventLog = new SystemEventLog();
            var cp = commandProcess;
            // When the job initializes, its backup ids are copied to the command process and the
            // run info, so the caller can read them after the run.
            runInfo.Logger.OnInitializeJob += (sender, args) =>
            {
                logger.Debug("{0}. {1}. LocalBackupId: \"{2}\".", nameof(RunJob), "OnInitializeJob", args.JobRunParameters.LocalBackupId);
                cp.LocalBackupId = args.JobRunParameters.LocalBackupId;
                cp.BackupId = args.JobRunParameters.BackupId;
                runInfo.BackupIdLocal = args.JobRunParameters.LocalBackupId;
                if (jobVersionSyncError != null)
                    runInfo.Logger.Log(Severity.Error, "Job_DifferenceVersionsSynkError", "Text", jobVersionSyncError.GetFullMessage());
            };
            // The handler is kept in a variable so the finally block can detach this same
            // delegate; a close request cancels the run with the request's code.
            EventHandler<CloseRequestEventArgs> onCloseRequest = (sender, e) => runInfo.Cancel(e.Code);
            cp.CloseRequest += onCloseRequest;

            try
            {
                string message;
                // An unknown run mode throws inside the try block, so it is reported through the
                // catch below with exit code 2.
                switch (runMode)
                {
                    case RunMode.Manually: message = string.Format(Strings.Ws_MsgSqlJobStartMessage2, jobInfo.Name, runInfo.BackupType.Name); break;
                    case RunMode.Schedule: message = string.Format(Strings.Ws_JobStartSceduleMessage2, jobInfo.Name, runInfo.BackupType.Name); break;
                    case RunMode.Cli: message = string.Format(Strings.Ws_JobStartCliMessage2, jobInfo.Name, runInfo.BackupType.Name); break;
                    default: throw new InvalidOperationException(string.Format(Strings.Cli_UnknownRunModeError1, runMode));
                }
                Console.Out.WriteLine(message);
                localEventLog.WriteInformation(1001, message);

                // The job is disposed before its status is read below; the status lives on
                // runInfo, not on the job.
                using (var job = JobFactory.CreateJob(jobDataInfo.ServerType, jobInfo))
                {
                    // Throwing from AfterBegin makes the stored conversion error fail the run from
                    // inside the job, after it has begun.
                    if (error2 != null)
                        job.AfterBegin += (sender, args) => throw error2;

                    logger.Debug("{0}. Executing the job...", nameof(RunJob));
                    job.Run(runInfo, jobPlanViolationInfo);
                }

                // Statuses other than Success and Failed write no end message and leave the exit
                // code unchanged.
                switch (runInfo.RunStatus)
                {
                    case JobRunStatus.Success:
                        message = string.Format(Strings.Job_EndSuccessLogMessage1, jobInfo.Name);
                        Console.Out.WriteLine(message);
                        localEventLog.WriteInformation(1050, message);
                        break;
                    case JobRunStatus.Failed:
                        message = string.Format(Strings.Job_EndFailedLogMessage1, jobInfo.Name);
                        Console.Out.WriteLine(message);
                        // An exit code already set by earlier work is kept; only a zero code
                        // becomes 1.
                        if (Environment.ExitCode == 0)
                            Environment.ExitCode = 1;
                        localEventLog.WriteError(1051, message);
                        break;
                }
            }
            catch (Exception error)
            {
                // Any exception, including one from building the start message or creating the
                // job, ends up here and sets exit code 2 unless a nonzero code is already set.
                var errorMessage = string.Format(Strings.Ws_MsgSqlJobStartError2, jobInfo.Name, runInfo.BackupType.Name);
                if (Environment.ExitCode == 0)
                    Environment.ExitCode = 2;
                Console.Error.WriteLine($"{errorMessage}: {error}");

                error.WriteErrorToEventLog(localEventLog, 1, errorMessage, new ExceptionInfo("JOB-BAK", 2001, 30));
            }
            finally
            {
                // Detaching here means later close requests on the shared command process no
                // longer reach a finished run.
                cp.CloseRequest -= onCloseRequest;
            }

            logger.Debug("{0}. Return.", nameof(RunJob));
        }

        /// <summary>
        /// Fills in the missing half of the id/name pair. If both are set or both are empty, the
        /// args come back unchanged. For example, name "Nightly" with no id gets the id found by
        /// that name, and an id with no name gets the name loaded by that id. The same object is
        /// changed and also returned.
        /// </summary>
        internal static JobStartArgs CheckStartArgs(JobStartArgs jobStartArgs)
        {
            var logger = Logger;
            logger.Trace("{0}. Begin. JobStartArgs: \"{1}\".", nameof(CheckStartArgs), jobStartArgs);
            if (jobStartArgs.JobId == null && !string.IsNullOrEmpty(jobStartArgs.JobName))
            {
                logger.Trace("{0}. Find job by JobName: \"{1}\".", nameof(CheckStartArgs), jobStartArgs.JobName);
                // A name with no matching job throws rather than leaving the id null.
                jobStartArgs.JobId = Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory().UsingF(f => f.FindJobByName(jobStartArgs.JobName))
                    ?? throw new InvalidOperationException(string.Format(Strings.Cli_JobNotFoundError2, jobStartArgs.JobName));
            }
            else if (string.IsNullOrEmpty(jobStartArgs.JobName) && jobStartArgs.JobId != null)
            {
                logger.Trace("{0}. Load job info by JobId: \"{1}\".", nameof(CheckStartArgs), jobStartArgs.JobId);
                // An id with no matching job throws with the same not-found message that RunJob
                // uses.
                var jobInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetJobShortInfo(jobStartArgs.JobId))
                    ?? throw new InvalidOperationException(string.Format(Strings.Cli_JobNotFoundError1, jobStartArgs.JobId));
                jobStartArgs.JobName = jobInfo.Name;
            }
            logger.Trace("{0}. Return: \"{1}\".", nameof(CheckStartArgs), jobStartArgs);
            return jobStartArgs;
        }
    }
}
