namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): BackupListRequest.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BackupListRequest", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class BackupListRequest : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Sent together with AllBackupStatuses. A null array and an empty array arrive
		/// differently.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public BackupStatus[] BackupStatuses { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool AllBackupStatuses { get; set; }

		[System.Runtime.Serialization.DataMember]
		public DateTimeInterval StartTimeInterval { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool? IsSent { get; set; }

		/// <summary>
		/// Null sends no limit; it differs from 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int? Limit { get; set; }
	}
}
