namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): one file attached to a mail that the
	/// service sends through the web service (SendEmailList), by name and content.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AttachmentDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AttachmentDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FileName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public byte[] Data { get; set; }
	}
}
