namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): a feature of the agent's profile.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "FeatureInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class FeatureInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public short FeatureId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public short AlgorithmId { get; set; }
	}
}
