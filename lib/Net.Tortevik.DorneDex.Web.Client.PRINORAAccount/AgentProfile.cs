namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): the agent's profile.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentProfile", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentProfile : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int AgentId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int Version { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string WorkingDir { get; set; }

		/// <summary>
		/// Arrays are null when omitted. A WinEventLogEntryType value not defined in this client
		/// makes the whole reply fail to deserialize.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public WinEventLogEntryType[] EventLogEntryTypes { get; set; }

		/// <summary>
		/// FeatureInfo is a different type from the PrinoraFeatureDataInfo in
		/// AgentPermissionDataInfo.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public FeatureInfo[] Features { get; set; }
	}
}
