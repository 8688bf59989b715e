namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): the down-alert feature, with the interval between two checks of a server.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DownAlertFeatureSubscription", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License.SubscriptionFeature")]
	public partial class DownAlertFeatureSubscription : PrinoraSubscriptionFeature
	{

		[System.Runtime.Serialization.DataMember]
		public long PingInterval { get; set; }
	}
}
