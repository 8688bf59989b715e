namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): the web log feature, with the address of the web log.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "WebLogFeatureSubscription", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License.SubscriptionFeature")]
	public partial class WebLogFeatureSubscription : PrinoraSubscriptionFeature
	{

		[System.Runtime.Serialization.DataMember]
		public string WebLogUri { get; set; }
	}
}
