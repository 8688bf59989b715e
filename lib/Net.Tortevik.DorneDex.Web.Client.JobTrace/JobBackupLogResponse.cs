namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupLogResponse.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupLogResponse", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupLogResponse : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Holds the string key, which also appears in BackupLogInfo and JobBackupLogRecord, beside
		/// a numeric id.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string BackupLogKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupLogId { get; set; }
	}
}
