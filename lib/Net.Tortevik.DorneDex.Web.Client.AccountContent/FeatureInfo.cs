namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): FeatureInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "FeatureInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class FeatureInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Value is text. Any conversion is up to the caller.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Value { get; set; }

		/// <summary>
		/// Both ids are 16-bit, range -32768 to 32767, and must stay short to match the service.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public short FeatureId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public short AlgorithmId { get; set; }
	}
}
