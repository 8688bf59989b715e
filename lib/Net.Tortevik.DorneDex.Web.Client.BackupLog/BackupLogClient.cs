namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// WCF client of the web service contract IBackupLog; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class BackupLogClient : System.ServiceModel.ClientBase<IBackupLog>, IBackupLog
	{
		public BackupLogClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo GetBackupObjectInfo(string agentKey, long backupObjectId)
		{
			return Channel.GetBackupObjectInfo(agentKey, backupObjectId);
		}

		/// <summary>
		/// Keyed by a backup object id, not a job id.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.BackupLog.JobShortInfo GetBackupJobInfo(string agentKey, long backupObjectId)
		{
			return Channel.GetBackupJobInfo(agentKey, backupObjectId);
		}

		/// <summary>
		/// The Ex variant returns BackupInfo[] where this one returns BackupObjectInfo[], and it
		/// adds a destination id.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo[] GetBackupsForRestore(string agentKey, long backupObjectId)
		{
			return Channel.GetBackupsForRestore(agentKey, backupObjectId);
		}

		/// <summary>
		/// destinationId is nullable, and null is sent as such.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupInfo[] GetBackupsForRestoreEx(string agentKey, long backupObjectId, System.Nullable<int> destinationId)
		{
			return Channel.GetBackupsForRestoreEx(agentKey, backupObjectId, destinationId);
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo[] GetBackupsForCleanup(string agentKey, Net.Tortevik.DorneDex.Web.Client.BackupLog.CleanupInfo cleanupInfo)
		{
			return Channel.GetBackupsForCleanup(agentKey, cleanupInfo);
		}

		public void DeleteBackupFiles(string agentKey, long backupObjectId)
		{
			Channel.DeleteBackupFiles(agentKey, backupObjectId);
		}

		/// <summary>
		/// Sends the whole id array in one message. pageSize is nullable and is sent as given.
		/// </summary>
		public void DeleteBackupFilesList(string agentKey, long[] backupObjectIds, System.Nullable<int> pageSize)
		{
			Channel.DeleteBackupFilesList(agentKey, backupObjectIds, pageSize);
		}
	}
}
