namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupLogInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupLogInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupLogInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ActionType { get; set; }

		/// <summary>
		/// A null array and an empty array arrive differently.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public BackupLogParameter[] Parameters { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? CreatedAt { get; set; }

		/// <summary>
		/// An enum here, while JobBackupLogRecord carries Severity as a byte.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Severity Severity { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupLogKey { get; set; }
	}
}
