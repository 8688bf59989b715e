namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): RegisterAgentRequestDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RegisterAgentRequestDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class RegisterAgentRequestDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AgentName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentVersion AgentVersion { get; set; }

		/// <summary>
		/// ApplicationType is also inside AgentVersion. The two are sent independently.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public ApplicationType ApplicationType { get; set; }

		/// <summary>
		/// Same flag as AgentSettings.AllowAddIndexToName.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool AllowAddIndexToName { get; set; }
	}
}
