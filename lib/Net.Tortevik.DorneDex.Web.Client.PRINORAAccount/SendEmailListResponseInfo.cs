namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): SendEmailListResponseInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "SendEmailListResponseInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Common")]
	public partial class SendEmailListResponseInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// EmailTo and EmailAddress are separate members. Either may be null when the service omits
		/// it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string EmailTo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public SendEmailListStatus Status { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string EmailAddress { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string MessageText { get; set; }
	}
}
