namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobBackupObjectFileRecord.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobBackupObjectFileRecord", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobBackupObjectFileRecord : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Keeps members this side does not know, so a record read from the service and sent back
		/// loses none of them.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FileName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool Exist { get; set; }

		/// <summary>
		/// Null means no size was sent. Zero is still a size, so test HasValue rather than the
		/// number.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long? FileSize { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string OutId { get; set; }
	}
}
