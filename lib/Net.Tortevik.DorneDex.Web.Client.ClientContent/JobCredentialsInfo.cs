namespace Net.Tortevik.DorneDex.Web.Client.ClientContent
{
	/// <summary>
	/// Data contract of the web service (ClientContent): a named set of database credentials of the agent (the secret parts stay on the agent), the jobs that use it and the kind of server.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobCredentialsInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class JobCredentialsInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? JobCredentialsId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int Version { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int[] JobIds { get; set; }

		[System.Runtime.Serialization.DataMember]
		public byte ServerType { get; set; }
	}
}
