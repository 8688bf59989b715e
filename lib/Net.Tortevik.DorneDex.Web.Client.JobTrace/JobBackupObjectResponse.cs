namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupObjectResponse.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupObjectResponse", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupObjectResponse : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Members without an Order are written in alphabetical order, so BackupObjectId comes
		/// before BackupObjectKey on the wire.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string BackupObjectKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }
	}
}
