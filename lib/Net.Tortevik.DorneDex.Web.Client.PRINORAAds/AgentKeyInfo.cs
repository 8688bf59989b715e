namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAds
{
	/// <summary>
	/// Data contract of the web service (PRINORAAds): AgentKeyInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentKeyInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentKeyInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AgentKey { get; set; }

		/// <summary>
		/// An omitted Guid arrives as Guid.Empty, which cannot be told from an empty value that was
		/// actually sent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.Guid InstallationId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid InstallationKey { get; set; }
	}
}
