namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobLimits.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobLimits", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobLimits : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Null means no value was sent. Zero is a value distinct from null, so test HasValue.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int? MaxDatabases { get; set; }
	}
}
