namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestoreBeginInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreBeginInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestoreBeginInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// JobCredentialsId, MessageId and StartTime are nullable and may be left out;
		/// BackupObjectId may not.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long? JobCredentialsId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? MessageId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ConnectionInfo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ObjectName { get; set; }

		/// <summary>
		/// An enum value that RestoreStatus does not define makes deserialization throw.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public RestoreStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? StartTime { get; set; }

		/// <summary>
		/// Null, not empty, when no element is sent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public RestoreBackupInfo[] Backups { get; set; }
	}
}
