namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupLogsRecord.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupLogsRecord", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupLogsRecord : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Groups log records under one BackupId. A null array and an empty array arrive
		/// differently.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public JobBackupLogRecord[] BackupLogRecords { get; set; }
	}
}
