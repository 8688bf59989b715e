/*
 * Message handlers that start database or folder backup downloads and cancel running ones. A start
 * request logs event 3001 and saves any destination sent with the message. It then picks
 * credentials and hands the backup object id, credentials and message id to AppLauncher. A cancel
 * request closes the running service process whose channel carries the requested download id.
 * Every handler reports failures in a DataActionResult rather than throwing; only the start
 * handlers log errors.
 */
using System;
using System.Linq;

using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Job;
using JobShortInfo = Net.Tortevik.DorneDex.Log.Job.JobShortInfo;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Download;
using Net.Tortevik.DorneDex.Tools;

using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Handling.Ext;
using Tortevik.Net.DorneDex.Service.Shell;

namespace Tortevik.Net.DorneDex.Service.Handling
{
	internal static class DownloadingActions
	{
		public static object DownloadBackupDatabase(IMessage message, ServiceContext context)
		{
			DownloadBackupDataInfo dataInfo = DownloadBackupDataInfo.CreateInstance(message.Data);
			DataActionResult result = new DataActionResult();

			SystemEventLog log = new SystemEventLog(true);
			log.WriteInformation(3001, String.Format(Strings.Ws_EventLogBackupDownloadMessage, dataInfo.BackupObjectId));

			try
			{
				JobCredentials jobCredentials;

				// Saving the destination first makes it available locally before the download
				// starts. Here encryption happens before SyncOfLocalDb, whose return value is what
				// gets saved.
				if (dataInfo.DestinationInfo != null)
				{
					using (var dbContextHandler = new ContextDatabaseHandler(context.Handler))
					{
						dbContextHandler.Destinations.SaveDestination(DestinationActions.EncryptData(dataInfo.DestinationInfo).SyncOfLocalDb(context));
					}
				}

				// A non-empty UserName means credentials come from the message. A null or empty
				// one means the job behind the backup object is found through BackupLogService and
				// its stored credentials are loaded.
				if (!String.IsNullOrEmpty(dataInfo.UserName))
				{
					jobCredentials = new JobCredentials(dataInfo);
				}
				else
				{
					JobShortInfo jobShortInfo = context.BackupLogService.GetBackupJobInfo(dataInfo.BackupObjectId);

					using (var dbContextHandler = new ContextDatabaseHandler(context.Handler))
					{
						jobCredentials = dbContextHandler.Jobs.LoadJobCredentials(jobShortInfo.JobId);
					}
				}

				// The result is marked successful as soon as this call returns, so it reports that
				// the download was launched, not that it finished.
				AppLauncher.DownloadDatabaseBackup(dataInfo.BackupObjectId, jobCredentials, message.MessageId);

				result.IsSuccess = true;
			}
			catch (Exception ex)
			{
				result.IsSuccess = false;
				result.Error = ex;
				result.Message = ex.GetFullMessage();

				log.WriteError(1, String.Format(Strings.Ws_EventLogBackupDownloadError, dataInfo.BackupObjectId) + Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// Same flow as DownloadBackupDatabase; only the AppLauncher call differs.
		/// </summary>
		public static object DownloadBackupFolder(IMessage message, ServiceContext context)
		{
			DownloadFolderBackupDataInfo dataInfo = DownloadFolderBackupDataInfo.CreateInstance(message.Data);
			DataActionResult result = new DataActionResult();

			SystemEventLog log = new SystemEventLog(true);
			log.WriteInformation(3001, String.Format(Strings.Ws_EventLogBackupDownloadMessage, dataInfo.BackupObjectId));

			try
			{
				JobCredentials jobCredentials;

				if (dataInfo.DestinationInfo != null)
				{
					using (var dbContextHandler = new ContextDatabaseHandler(context.Handler))
					{
						dbContextHandler.Destinations.SaveDestination(DestinationActions.EncryptData(dataInfo.DestinationInfo).SyncOfLocalDb(context));
					}
				}

				if ( !String.IsNullOrEmpty(dataInfo.UserName) )
				{
					jobCredentials = new JobCredentials(dataInfo);
				}
				else
				{
					JobShortInfo jobShortInfo = context.BackupLogService.GetBackupJobInfo(dataInfo.BackupObjectId);

					using (var dbContextHandler = new ContextDatabaseHandler(context.Handler))
					{
						jobCredentials = dbContextHandler.Jobs.LoadJobCredentials(jobShortInfo.JobId);
					}
				}

				AppLauncher.DownloadFolderBackup(dataInfo.BackupObjectId, jobCredentials, message.MessageId);

				result.IsSuccess = true;
			}
			catch (Exception ex)
			{
				result.IsSuccess = false;
				result.Error = ex;
				result.Message = ex.GetFullMessage();

				log.WriteError(1, String.Format(Strings.Ws_EventLogBackupDownloadError, dataInfo.BackupObjectId) + Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// Never writes to the event log; errors are returned only in the result.
		/// </summary>
		public static object CancelDownloadBackupObject(IMessage message, ServiceContext context)
		{
			DownloadBackupCancelDataInfo data = DownloadBackupCancelDataInfo.CreateInstance(message.Data);
			DataActionResult result = new DataActionResult();

			try
			{
				// The lazy query runs inside the loop and matches only channels whose nullable
				// DownloadId has a value equal to the requested id.
				var query = ServiceProcess.Processes.Where(x => x.Value.Channel.DownloadId.HasValue && x.Value.Channel.DownloadId.Value == data.DownloadId);

				Exception cancelException = null;
				
				foreach (var keyValuePair in query)
				{
					try
					{
						keyValuePair.Value.Channel.Close(ProcessCloseCode.ProcessCancel);

						// Clears any error left by an earlier failed close, so one successful
						// close makes the whole request succeed and stops the loop.
						cancelException = null;

						break;
					}
					catch ( Exception ex )
					{
						// A failed close is remembered and the loop tries the next matching
						// process; if every close fails, the last exception is reported.
						cancelException = ex;
					}
				}

				// When no process matches, cancelException stays null, so the request reports
				// success with no message.
				result.IsSuccess = cancelException == null;
				result.Error = cancelException;
				result.Message = cancelException != null ? cancelException.GetFullMessage() : null;
			}
			catch (Exception ex)
			{
				result.IsSuccess = false;
				result.Error = ex;
				result.Message = ex.GetFullMessage();
			}

			return result;
		}
	}
}
