namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupItemInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupItemInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupItemInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? MessageId { get; set; }

		/// <summary>
		/// A nullable enum: null is sent as nil, and any other value must be defined in
		/// BackupStatus.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public BackupStatus? BackupStatus { get; set; }

		/// <summary>
		/// Not nullable, so an unset StartTime is sent as DateTime.MinValue.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime StartTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? EndTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		/// <summary>
		/// A char goes on the wire as its numeric code, so 'A' is written as 65.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public char BackupType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool? IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long ArchiveSize { get; set; }
	}
}
