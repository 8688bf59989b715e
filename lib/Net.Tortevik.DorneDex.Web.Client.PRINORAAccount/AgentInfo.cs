namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): AgentInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// An absent id reads as 0 and an absent AgentGuid as Guid.Empty. These defaults cannot be
		/// told apart from values actually sent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int AgentId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AgentKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AgentName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid AgentGuid { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsActive { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AccountName { get; set; }

		/// <summary>
		/// Nested contracts are null when the service omits them, so check before dereferencing.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public PrivateLabelInfo PrivateLabel { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentProfile Profile { get; set; }

		[System.Runtime.Serialization.DataMember]
		public LicenseResponseDataInfo LicenseResponseDataInfo { get; set; }
	}
}
