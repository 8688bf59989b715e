namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): SmtpInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "SmtpInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class SmtpInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Plain strings. Nothing in this contract checks that either one holds a valid address.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string MailFrom { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string MailTo { get; set; }
	}
}
