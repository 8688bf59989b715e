namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupResponse.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupResponse", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupResponse : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int ResponseNumber { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ResponseMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		/// <summary>
		/// Each array may be null. DataContractSerializer yields null, not an empty array, for a
		/// nil or missing element, so check before indexing.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public JobBackupObjectResultResponse[] BackupObjectResultResponses { get; set; }

		[System.Runtime.Serialization.DataMember]
		public JobBackupObjectResponse[] BackupObjectResponses { get; set; }

		[System.Runtime.Serialization.DataMember]
		public JobBackupLogResponse[] BackupLogResponses { get; set; }
	}
}
