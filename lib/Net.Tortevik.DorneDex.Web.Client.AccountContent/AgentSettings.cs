namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): AgentSettings.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentSettings", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentSettings : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AgentName { get; set; }

		/// <summary>
		/// Int members default to 0 when absent, so 0 cannot be told apart from a missing id.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int AgentId { get; set; }

		/// <summary>
		/// Also sent at registration in RegisterAgentRequestDto. Keep the two in step.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool AllowAddIndexToName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string WorkingDirectory { get; set; }
	}
}
