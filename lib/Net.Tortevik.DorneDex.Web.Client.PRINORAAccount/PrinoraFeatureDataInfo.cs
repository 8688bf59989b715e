namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): PrinoraFeatureDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "PrinoraFeatureDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License.SubscriptionFeature")]
	public partial class PrinoraFeatureDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Enums. A value the service adds that this client lacks makes the whole reply fail to
		/// deserialize.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public PrinoraSubscriptionFeatureState State { get; set; }

		[System.Runtime.Serialization.DataMember]
		public PrinoraSubscriptionFeatureBehavior Behavior { get; set; }
	}
}
