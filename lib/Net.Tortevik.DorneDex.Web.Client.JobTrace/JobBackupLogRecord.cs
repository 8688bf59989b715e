namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupLogRecord.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupLogRecord", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupLogRecord : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ActionType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime CreatedTime { get; set; }

		/// <summary>
		/// A byte here, while BackupLogInfo carries Severity as an enum.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public byte Severity { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupLogKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public JobBackupLogParamRecord[] BackupLogParamRecords { get; set; }
	}
}
