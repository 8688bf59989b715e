namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): ObjectFileInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ObjectFileInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class ObjectFileInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectFileId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FileName { get; set; }

		/// <summary>
		/// Nullable here, unlike the bool in JobBackupObjectFileRecord. Null means no value was
		/// sent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool? Exist { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string OutId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? FileSize { get; set; }
	}
}
