/*
 * Wraps the remote backup log service for one agent: each public method passes CreateClient as a
 * factory, together with a single client call, to WcfExtensions, then turns the web reply into
 * local types through the ClientExt ToLocalData overloads. For cleanup, the local CleanupInfo is
 * first turned into its web form through ToWebData. The instance keeps no client or other state.
 * Calls that return data go through UsingF, and the two delete calls, which return nothing, go
 * through UsingA.
 */
using System.Linq;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Job;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using BackupLogClient = Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupLogClient;
using Tortevik.Net.DorneDex.Service.Backup.Ext;
using Tortevik.Net.DorneDex.Service.Job.Ext;

namespace Tortevik.Net.DorneDex.Service.Backup
{
	internal class BackupLogHandler
	{
		public BackupObjectInfo GetBackupObjectInfo(string agentKey, long backupObjectId)
		{
			var backupObjectInfo =  WcfExtensions.UsingF(CreateClient,
				client => client.GetBackupObjectInfo(agentKey, backupObjectId));
			// A null reply from the service yields null here instead of a converted object.
			return backupObjectInfo?.ToLocalData();
		}

		public JobShortInfo GetBackupJobInfo(string agentKey, long backupObjectId)
		{
			return GetBackupJobInfo(this, agentKey, backupObjectId);
		}

		private static JobShortInfo GetBackupJobInfo(BackupLogHandler handler, string agentKey, long backupObjectId)
		{
			var jobShortInfo = WcfExtensions.UsingF(handler.CreateClient,
				client => client.GetBackupJobInfo(agentKey, backupObjectId));
			return jobShortInfo?.ToLocalData();
		}
		public BackupObjectInfo[] GetBackupsForRestore(string agentKey, long backupObjectId)
		{
			var infos = WcfExtensions.UsingF(CreateClient, 
				client => client.GetBackupsForRestore(agentKey, backupObjectId));
			// Each returned element is converted on its own, and a null array from the service is
			// passed on as null, not as an empty array.
			return infos?.Select(x=>x.ToLocalData()).ToArray();
		}

		public BackupInfo[] GetBackupsForRestoreEx(string agentKey, long backupObjectId, DestinationId destinationId)
		{
			// Only the global part of the destination id is sent to the service.
			var infos = WcfExtensions.UsingF(CreateClient,
				client => client.GetBackupsForRestoreEx(agentKey, backupObjectId, destinationId.GlobalId));
			return infos?.Select(x => x.ToLocalData()).ToArray();
		}


		public BackupObjectInfo[] GetBackupsForCleanup(string agentKey, CleanupInfo cleanupInfo)
		{
			var backupInfos = WcfExtensions.UsingF(CreateClient,
				client => client.GetBackupsForCleanup(agentKey, cleanupInfo.ToWebData()));
			return backupInfos?.Select(x=>x.ToLocalData()).ToArray();
		}

		public void DeleteBackupFiles(string agentKey, long backupObjectId)
		{
			WcfExtensions.UsingA(CreateClient,
				client => client.DeleteBackupFiles(agentKey, backupObjectId));
		}

		public void DeleteBackupFilesList(string agentKey, long[] backupObjectIds)
		{
			WcfExtensions.UsingA(CreateClient,
				client => client.DeleteBackupFilesList(agentKey, backupObjectIds, 128));
		}


		protected BackupLogClient CreateClient()
		{
			return ServiceProvider.CreateBackupLogClient();
		}
	}
}
