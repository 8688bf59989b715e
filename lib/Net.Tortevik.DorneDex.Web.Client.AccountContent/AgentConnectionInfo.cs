namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): AgentConnectionInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentConnectionInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentConnectionInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Sent by UpdateAgentConnection and returned in AgentInfo.ConnectionInfo. It is a
		/// credential, so keep it out of logs.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string AccessToken { get; set; }
	}
}
