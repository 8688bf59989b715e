namespace Net.Tortevik.DorneDex.Web.Client.ClientContent
{
	/// <summary>
	/// Data contract of the web service (ClientContent): whether the agent's jobs use command or SQL scripts.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentScriptsInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentScriptsInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool UsedCmdScripts { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool UsedSqlScripts { get; set; }
	}
}
