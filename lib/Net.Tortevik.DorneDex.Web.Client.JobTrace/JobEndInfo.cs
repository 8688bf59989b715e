namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobEndInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobEndInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobEndInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string JobName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		/// <summary>
		/// BackupStatus is an enum written by name. A value the receiving side does not define
		/// makes reading the message throw.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public BackupStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long Size { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long ArchiveSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? EndAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public BackupMailLogInfo MailLogInfo { get; set; }

		/// <summary>
		/// Two schedule members travel side by side. Either may be null, and the serializer fills
		/// only what the other side sends.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public BackupSchedulePointInfo NextScheduledBackup { get; set; }

		[System.Runtime.Serialization.DataMember]
		public BackupSchedulePointInfo2 NextScheduledBackup2 { get; set; }
	}
}
