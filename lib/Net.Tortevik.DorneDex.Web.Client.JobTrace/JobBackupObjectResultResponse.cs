namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupObjectResultResponse.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupObjectResultResponse", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupObjectResultResponse : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupObjectResultKey { get; set; }

		/// <summary>
		/// Not nullable and not required, so an absent element reads as 0 rather than failing.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long BackupObjectResultId { get; set; }
	}
}
