namespace Net.Tortevik.DorneDex.Web.Client.Notifer
{
	/// <summary>
	/// Data contract of the web service (Notifer): EmailInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "EmailInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class EmailInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Same contract name and namespace as the PRINORAAccount EmailInfo but different members,
		/// so the two types are not interchangeable.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string EmailTo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Subject { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Body { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsHtml { get; set; }
	}
}
