namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestoreBackupInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreBackupInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestoreBackupInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }

		/// <summary>
		/// Nullable, unlike BackupObjectId, which reads as 0 when it is absent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long? DownloadId { get; set; }

		/// <summary>
		/// DataContractSerializer throws on an enum value that RestoreBackupStatus does not define,
		/// so both sides need the same members.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public RestoreBackupStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }
	}
}
