namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupSchedulePointInfo2.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupSchedulePointInfo2", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupSchedulePointInfo2 : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Only JobId is required here. BackupTime and BackupType can each be null on their own.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? BackupTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public char? BackupType { get; set; }
	}
}
