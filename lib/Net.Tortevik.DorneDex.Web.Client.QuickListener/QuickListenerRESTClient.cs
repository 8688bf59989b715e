namespace Net.Tortevik.DorneDex.Web.Client.QuickListener
{
	/// <summary>
	/// WCF client of the web service contract IQuickListenerREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class QuickListenerRESTClient : System.ServiceModel.ClientBase<IQuickListenerREST>, IQuickListenerREST
	{
		public QuickListenerRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public CheckupResultREST CheckREST(int agentId, string requestTag)
		{
			return Channel.CheckREST(agentId, requestTag);
		}

		public CheckupResultREST Check2REST(string agentKey, string requestTag)
		{
			return Channel.Check2REST(agentKey, requestTag);
		}

		public CheckupResultREST Check3REST(string agentKey, string requestTag, System.Guid sessionId)
		{
			return Channel.Check3REST(agentKey, requestTag, sessionId);
		}
	}
}
