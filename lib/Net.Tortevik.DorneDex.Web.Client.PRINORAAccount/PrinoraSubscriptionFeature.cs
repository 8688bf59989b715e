namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): how a feature of the product behaves under the user's subscription, and the texts shown for it.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "PrinoraSubscriptionFeature", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License.SubscriptionFeature")]
	public partial class PrinoraSubscriptionFeature : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public PrinoraSubscriptionFeatureBehavior PrinoraSubscriptionFeatureBehavior { get; set; }

		[System.Runtime.Serialization.DataMember]
		public PrinoraSubscriptionFeatureState PrinoraSubscriptionFeatureState { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string JobLogMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string UiWarningMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string UpgradeMessageText { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string UiLink { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool? IsActiveBydefault { get; set; }
	}
}
