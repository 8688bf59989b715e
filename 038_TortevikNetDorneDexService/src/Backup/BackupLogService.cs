/*
 * Serves the local backup log contract by adding the agent key from the service context to each
 * call and forwarding it to a lazily created BackupLogHandler. Restore listings can come from
 * local data instead when the agent profile keeps its log locally. Per job and destination data is
 * read and written through LocalDataExt on the local database, not through the remote service.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Job;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.Net.DorneDex.Service.Backup.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Restore;
using DestinationId = Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId;

namespace Tortevik.Net.DorneDex.Service.Backup
{
	/// <summary>
	/// One instance takes all calls and may run them at the same time, which is why Handler is
	/// created under a lock.
	/// </summary>
	[ServiceBehavior(
		InstanceContextMode = InstanceContextMode.Single,
		ConcurrencyMode = ConcurrencyMode.Multiple,
		IncludeExceptionDetailInFaults = true)]
	internal class BackupLogService : IBackupLog
	{
		public BackupLogService(ServiceContext context)
		{
			_handler = null;
			_syncRoot = new object();
			Context = context;
		}

		public BackupObjectInfo GetBackupObjectInfo(long backupObjectId)
		{
			return Handler.GetBackupObjectInfo(Context.AgentIdentificator.AgentKey, backupObjectId);
		}

		public JobShortInfo GetBackupJobInfo(long backupObjectId)
		{
			return Handler.GetBackupJobInfo(Context.AgentIdentificator.AgentKey, backupObjectId);
		}

		public BackupObjectInfo[] GetBackupsForRestore(long backupObjectId)
		{
			return Handler.GetBackupsForRestore(Context.AgentIdentificator.AgentKey, backupObjectId);
		}

		public BackupInfo[] GetBackupsForRestoreEx(long backupObjectId, DestinationId destinationId)
		{
			// The profile is read again on every call, and its database handler is disposed before
			// either branch runs.
			bool keepLogLocal;
			using (var handler = new ContextDatabaseHandler(Context.Handler))
			{
				keepLogLocal = handler.Profile.LoadAgentProfile().KeepLogLocal;
			}
			// The local path ignores destinationId, and only the remote path uses it.
			if (keepLogLocal)
				return RestoreUtility.GetBackupsForRestore(backupObjectId, Context);
			return Handler.GetBackupsForRestoreEx(Context.AgentIdentificator.AgentKey, backupObjectId, destinationId);
		}

		public BackupObjectInfo[] GetBackupsForCleanup(CleanupInfo cleanupInfo)
		{
			return Handler.GetBackupsForCleanup(Context.AgentIdentificator.AgentKey, cleanupInfo);
		}

		public void DeleteBackupFiles(long backupObjectId)
		{
			Handler.DeleteBackupFiles(Context.AgentIdentificator.AgentKey, backupObjectId);
		}

		public void DeleteBackupFilesList(BackupObjectInfo[] backupObjectIds)
		{
			// Entries without a BackupObjectId are dropped, so if none has one an empty id array
			// is still sent.
			Handler.DeleteBackupFilesList(Context.AgentIdentificator.AgentKey, backupObjectIds
				.Where(info => info.BackupObjectId.HasValue)
				.Select(info => info.BackupObjectId.Value)
				.ToArray());
		}

		public JobDestinationDataInfo GetJobDestinationData(int jobId, int destinationId)
		{
			return LocalDataExt.GetJobDestinationData(Context, jobId, destinationId);
		}

		public void SetJobDestinationData(int jobId, int destinationId, JobDestinationDataInfo jobDestinationData)
		{
			LocalDataExt.SetJobDestinationData(Context, jobId, destinationId, jobDestinationData);
		}

		protected BackupLogHandler Handler
		{
			get
			{
				// This is double-checked locking: the volatile field lets this first test skip the
				// lock once the handler is set, and the second test inside the lock stops two
				// threads that both saw null from each creating a handler.
				if (_handler == null)
				{
					lock (_syncRoot)
					{
						if (_handler == null)
						{
							_handler = new BackupLogHandler();
						}
					}
				}
				return _handler;
			}
		}

		public ServiceContext Context { get; private set; }


		#region Fields

		private volatile BackupLogHandler _handler;
		private readonly object _syncRoot;

		#endregion
	}
}
