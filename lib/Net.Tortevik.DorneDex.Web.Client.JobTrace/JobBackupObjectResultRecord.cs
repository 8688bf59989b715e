namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupObjectResultRecord.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupObjectResultRecord", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupObjectResultRecord : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public byte ObjectType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ObjectName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime BackupTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		/// <summary>
		/// ObjectStatus and ObjectType are single bytes, so a wider value must be narrowed to
		/// 0..255 before assignment.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public byte ObjectStatus { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupObjectResultKey { get; set; }

		/// <summary>
		/// Free text with no length limit in the contract. The binding's reader quota caps string
		/// content at 64 MiB.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string DetailInfo { get; set; }
	}
}
