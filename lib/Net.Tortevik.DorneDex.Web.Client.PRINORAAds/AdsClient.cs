namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAds
{
	/// <summary>
	/// WCF client of the web service contract IAds; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class AdsClient : System.ServiceModel.ClientBase<IAds>, IAds
	{
		public AdsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public AdsInfo GetAds(AgentKeyInfo agentKey)
		{
			return Channel.GetAds(agentKey);
		}

		public AdsInfo GetAdsXaml(AgentKeyInfo agentKey)
		{
			return Channel.GetAdsXaml(agentKey);
		}
	}
}
