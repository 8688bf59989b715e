namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupObjectResultInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupObjectResultInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupObjectResultInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Has the same contract name and namespace as the BackupLog class, but ObjectType is a
		/// byte and BackupObjectResultId is nullable here.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public byte ObjectType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ObjectName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? BackupAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public BackupObjectStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupObjectResultKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string DetailInfo { get; set; }

		/// <summary>
		/// Nullable here, but not in the BackupLog class; null is sent as nil.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long? BackupObjectResultId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FullObjectName { get; set; }
	}
}
