namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): AgentInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// No member sets Name or Order, so the property name is the element name on the wire.
		/// Renaming a property here stops it matching the service.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int AgentId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AgentKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AgentName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AccountName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsActive { get; set; }

		/// <summary>
		/// Members are not IsRequired, so these three are null when the service omits them.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public AgentConnectionInfo ConnectionInfo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentProfile Profile { get; set; }

		[System.Runtime.Serialization.DataMember]
		public PrivateLabelInfo PrivateLabel { get; set; }
	}
}
