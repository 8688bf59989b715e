/*
 * Handles restore requests arriving as service messages: two handlers start a restore, of a
 * database or of a folder, and one cancels running restores. Both start handlers first write an
 * informational event. When the request carries destination info, they convert it, sync it with
 * the local database and save it before launching the work. Database restore hands off to
 * ProgramCommon and needs the message id. Folder restore hands off to AppLauncher after taking
 * credentials either from the request or from the job that made the backup. Cancellation finds
 * running processes by restore id and closes their channels.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Cli;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using NLog;
using Logger = NLog.Logger;
using Tortevik.Net.DorneDex.Service.Handling.Ext;
using Tortevik.Net.DorneDex.Service.Shell;


namespace Tortevik.Net.DorneDex.Service.Handling
{
    /// <summary>
    /// Класс предназначен для обработки событий, связанных с восстановлением.
    /// </summary>
    internal static class RestoringActions
    {
        /// <summary>
        /// A fresh NLog logger lookup happens on every access; only RestoreDatabase uses it, for
        /// debug and error tracing.
        /// </summary>
        private static NLog.Logger Log
        {
            get { return LogManager.GetCurrentClassLogger();}
        }

        public static object RestoreDatabase(IMessage message, ServiceContext context)
        {
            var data = RestoreDataInfo.CreateInstance(message.Data);

            Log.Debug($"{nameof(RestoreDatabase)}. Begin. BackupObjectId: \"{data.BackupObjectId}\"; JobCredentialsId: \"{data.JobCredentialsId}\"; ObjectName: \"{data.ObjectName}\".");

            var actionResult = new DataActionResult();
            var log = new SystemEventLog(true);
            log.WriteInformation(4001, 
                string.Format(Strings.Ws_EventLogObjectRestoreMessage, data.ObjectName));

            try
            {
                // Destination info is optional; when present it is saved first, so it stays saved
                // even if the message-id check below fails.
                if (data.DestinationInfo!=null)
                {
                    using (var dbHandler = new ContextDatabaseHandler(context.Handler))
                    {
                        dbHandler.Destinations.SaveDestination(
                            data.DestinationInfo.ToServiceData().SyncOfLocalDb(context));
                    }
                }

                // The restore is started with the message id, so a message without one fails here
                // and is reported as a failed result, not thrown.
                if (!message.MessageId.HasValue)
                    throw new InvalidOperationException("Message id can't be null.");

                ProgramCommon.RestoreDatabase(data, message.MessageId.Value);

                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                // Failures go to both NLog and the system event log, and the result carries the
                // exception back to the caller.
                Log.Error(ex, nameof(RestoreDatabase));

                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");
                log.WriteError(1, string.Format(Strings.Ws_EventLogObjectRestoreError, data.ObjectName)
                    + Environment.NewLine
                    + ex.GetFullMessage(128, " > "), ex.StackTrace);
            }

            Log.Debug($"{nameof(RestoreDatabase)}. Return: \"{actionResult}\".");
            return actionResult;
        }

        /// <summary>
        /// Matches running processes by RestoreId from the request rather than by message id; every
        /// match is closed, and finding none still counts as success.
        /// </summary>
        public static object CancelRestoreDatabase(IMessage message, ServiceContext context)
        {
            var data = RestoreCancelDataInfo.CreateInstance(message.Data);
            var actionResult = new DataActionResult();

            // ToArray takes a fixed list of matches before any channel is closed, so the loop does
            // not iterate over the live Processes collection.
            try
            {
                // получаем список активных процессов
                var procesessРесторе = ServiceProcess.Processes.Where(x =>
                        x.Value.Channel.RestoreId.HasValue &&
                        x.Value.Channel.RestoreId.Value == data.RestoreId)
                    .ToArray();

                // закрываем его
                foreach (var process in procesessРесторе)
                {
                    // для отмены процесса достаточно закрыть канал.
                    try
                    {
                        // Closing the channel with ProcessCancel is what cancels the process;
                        // ObjectDisposedException means the channel is already gone and is
                        // ignored.
                        process.Value.Channel.Close(ProcessCloseCode.ProcessCancel);
                    }
                    catch (ObjectDisposedException) { }
                    catch (Exception ex)
                    {
                        // Other close errors are logged per process and neither stop the loop nor
                        // mark the result as failed.
                        ex.WriteErrorToEventLog(1, Strings.Ws_CancelationRestoreFailedError, new ExceptionInfo("JOB-RES", 6001, 4));
                    }
                }

                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");
                
                var log = new SystemEventLog(true);
                log.WriteError(
                    1, 
                    Strings.Ws_CancelationRestoreFailedError + Environment.NewLine + ex.GetFullMessage(128, " > "), 
                    ex.StackTrace
                    );
            }

            return actionResult;
        }

        /// <summary>
        /// Unlike the other handlers, a failure here is logged and rethrown, so the caller gets the
        /// exception and the result filled in the catch is never returned.
        /// </summary>
        public static object RestoreFolder(IMessage message, ServiceContext context)
        {
            var data = FolderRestoreDataInfo.CreateInstance(message.Data);

            var actionResult = new DataActionResult();
            var log = new SystemEventLog(true);
            log.WriteInformation(4004,
                string.Format(Strings.Ws_EventLogObjectRestoreMessage, data.ObjectName));

            try
            {
                if (data.DestinationInfo!=null)
                {
                    using (var dbHandler = new ContextDatabaseHandler(context.Handler))
                    {
                        dbHandler.Destinations.SaveDestination(
                            data.DestinationInfo.ToServiceData().SyncOfLocalDb(context));
                    }
                }
                JobCredentials jobCredentials;
                // A non-empty UserName means credentials are built from the request itself;
                // otherwise the backup object's job is looked up and its stored credentials are
                // loaded.
                if (!string.IsNullOrEmpty(data.UserName))
                    jobCredentials = new JobCredentials(data);
                else
                {
                    var job = context.BackupLogService.GetBackupJobInfo(data.BackupObjectId);
                    using (var dbHandler = new ContextDatabaseHandler(context.Handler))
                    {
                        jobCredentials = dbHandler.Jobs.LoadJobCredentials(job.JobId);
                    }
                }
                
                // MessageId is passed as is and may be null here, unlike RestoreDatabase, which
                // requires it.
                AppLauncher.RestoreFolder(
                    data.BackupObjectId, 
                    data.ObjectName, 
                    data.FolderPath,
                    data.ArchivesPassword, 
                    jobCredentials, 
                    message.MessageId);

                actionResult.IsSuccess = true;
                actionResult.Error = null;
                actionResult.Message = null;
            }
            catch (Exception ex)
            {
                actionResult.IsSuccess = false;
                actionResult.Error = ex;
                actionResult.Message = ex.GetFullMessage(128, " > ");
                log.WriteError(1, string.Format(Strings.Ws_EventLogObjectRestoreError, data.ObjectName)
                    + Environment.NewLine
                    + ex.GetFullMessage(128, " > "), ex.StackTrace);
                throw;
            }

            return actionResult;
        }
    }
}
