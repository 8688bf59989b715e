namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupObjectInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupObjectInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupObjectInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int DestinationId { get; set; }

		/// <summary>
		/// A raw byte, unlike the enum in the BackupLog BackupObjectResultInfo. Any value from 0 to
		/// 255 serializes without a check.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public byte ObjectType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ObjectName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Folder { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? BackupAt { get; set; }

		/// <summary>
		/// A null array and an empty array arrive differently.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public ObjectFileInfo[] ObjectFileInfos { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupObjectKey { get; set; }

		/// <summary>
		/// Size and ArchiveSize are separate values, and an unset one is sent as 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long Size { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long ArchiveSize { get; set; }
	}
}
