namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// Data contract of the web service (BackupLog): BackupInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int JobId { get; set; }

		/// <summary>
		/// A char, and the service's member must be a char too for the types to match.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public char BackupType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		/// <summary>
		/// Kept as two separate DateTimes. This class does not check that EndTime follows
		/// StartTime.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime StartTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime EndTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public BackupStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupKey { get; set; }

		/// <summary>
		/// Size and ArchiveSize are separate 64-bit counts.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long Size { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long ArchiveSize { get; set; }

		/// <summary>
		/// BackupObjects and BackupObjectResults are null when absent. Each BackupObjectInfo links
		/// back through its BackupId.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public BackupObjectInfo[] BackupObjects { get; set; }

		[System.Runtime.Serialization.DataMember]
		public BackupObjectResultInfo[] BackupObjectResults { get; set; }
	}
}
