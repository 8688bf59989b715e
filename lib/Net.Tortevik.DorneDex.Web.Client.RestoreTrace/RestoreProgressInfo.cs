namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestoreProgressInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreProgressInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestoreProgressInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Same members as RestoreEndInfo but a separate contract name, so an instance of one
		/// cannot be sent where the other is expected.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long RestoreId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public RestoreStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? EndTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public RestoreBackupInfo[] Backups { get; set; }
	}
}
