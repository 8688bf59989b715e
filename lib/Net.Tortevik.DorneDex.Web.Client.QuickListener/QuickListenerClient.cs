namespace Net.Tortevik.DorneDex.Web.Client.QuickListener
{
	/// <summary>
	/// WCF client of the web service contract IQuickListener; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class QuickListenerClient : System.ServiceModel.ClientBase<IQuickListener>, IQuickListener
	{
		public QuickListenerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public CheckupResult Check(int agentId, string requestTag)
		{
			return Channel.Check(agentId, requestTag);
		}

		public CheckupResult Check2(string agentKey, string requestTag)
		{
			return Channel.Check2(agentKey, requestTag);
		}

		public CheckupResult Check3(string agentKey, string requestTag, System.Guid sessionId)
		{
			return Channel.Check3(agentKey, requestTag, sessionId);
		}
	}
}
