namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBeginInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBeginInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBeginInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? MessageId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsQuiet { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public char BackupType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? BeginAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupKey { get; set; }

		/// <summary>
		/// BackupMode is an enum written by member name. A name the reading side does not define
		/// fails deserialization.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public BackupMode Mode { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MajorAppVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MinorAppVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int PatchAppVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int RevisionAppVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? JobCredentialsId { get; set; }

		/// <summary>
		/// Nullable bool: null means the flag was not sent, which is not the same as false.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool? IsEncrypted { get; set; }
	}
}
