namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): SendEmailListInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "SendEmailListInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Common")]
	public partial class SendEmailListInfo : BaseSignedInfo
	{
		[System.Runtime.Serialization.DataMember]
		public EmailType EmailType { get; set; }

		/// <summary>
		/// EmailList and To are both recipient arrays. A null array is sent as nil, an empty one as
		/// an empty element.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string[] EmailList { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Subject { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Body { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string From { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string[] To { get; set; }

		/// <summary>
		/// Attachments travel in the same message, so its size grows with theirs.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public AttachmentDto[] Attachments { get; set; }
	}
}
