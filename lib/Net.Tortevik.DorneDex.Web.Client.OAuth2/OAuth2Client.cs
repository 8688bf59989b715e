namespace Net.Tortevik.DorneDex.Web.Client.OAuth2
{
	/// <summary>
	/// WCF client of the web service contract IOAuth2; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class OAuth2Client : System.ServiceModel.ClientBase<IOAuth2>, IOAuth2
	{
		public OAuth2Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public TokenInfo GetTokenInfo(string agentKey, int destinationId)
		{
			return Channel.GetTokenInfo(agentKey, destinationId);
		}
	}
}
