namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// WCF client of the web service contract IBackupLogREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class BackupLogRESTClient : System.ServiceModel.ClientBase<IBackupLogREST>, IBackupLogREST
	{
		public BackupLogRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunUploadResultREST GetBackupObjectInfoREST(string agentKey, long backupObjectId)
		{
			return Channel.GetBackupObjectInfoREST(agentKey, backupObjectId);
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.JobShortInfoREST GetBackupJobInfoREST(string agentKey, long backupObjectId)
		{
			return Channel.GetBackupJobInfoREST(agentKey, backupObjectId);
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunUploadResultsREST GetBackupsForRestoreREST(string agentKey, long backupObjectId)
		{
			return Channel.GetBackupsForRestoreREST(agentKey, backupObjectId);
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunsREST GetBackupsForRestoreExREST(string agentKey, long backupObjectId, string destinationId)
		{
			return Channel.GetBackupsForRestoreExREST(agentKey, backupObjectId, destinationId);
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunUploadResultsREST GetBackupsForCleanupREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.BackupLog.CleanupInfo cleanupInfo)
		{
			return Channel.GetBackupsForCleanupREST(agentKey, cleanupInfo);
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseVoid DeleteBackupFilesREST(string agentKey, long backupObjectId)
		{
			return Channel.DeleteBackupFilesREST(agentKey, backupObjectId);
		}

		public Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseVoid DeleteBackupFilesListREST(string agentKey, long[] backupObjectIds, string pageSize)
		{
			return Channel.DeleteBackupFilesListREST(agentKey, backupObjectIds, pageSize);
		}
	}
}
