namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): EmailInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "EmailInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class EmailInfo : BaseSignedInfo
	{
		/// <summary>
		/// Derives from BaseSignedInfo and has EmailType. The Notifer EmailInfo with the same
		/// contract name has IsHtml instead.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public EmailType EmailType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string EmailTo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Subject { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Body { get; set; }
	}
}
