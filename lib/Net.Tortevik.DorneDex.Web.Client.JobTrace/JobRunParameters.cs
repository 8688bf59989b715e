namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobRunParameters.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobRunParameters", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobRunParameters : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string BackupKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupId { get; set; }

		/// <summary>
		/// Nested contract that is null when the service omits it, so check it before reading
		/// MaxDatabases.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public JobLimits Limits { get; set; }
	}
}
