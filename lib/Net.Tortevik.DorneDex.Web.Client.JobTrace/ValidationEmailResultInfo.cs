namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): ValidationEmailResultInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ValidationEmailResultInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class ValidationEmailResultInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string EmailAddress { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Reason { get; set; }

		/// <summary>
		/// EmailState is an enum written by name. Reason is separate free text and may be null.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public EmailState State { get; set; }
	}
}
