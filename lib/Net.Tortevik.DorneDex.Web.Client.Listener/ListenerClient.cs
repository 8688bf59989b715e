namespace Net.Tortevik.DorneDex.Web.Client.Listener
{
	/// <summary>
	/// WCF client of the web service contract IListener; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class ListenerClient : System.ServiceModel.ClientBase<IListener>, IListener
	{
		public ListenerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public Net.Tortevik.DorneDex.Messages.Client.Core.CheckupResult Check(int agentId, string requestTag)
		{
			return Channel.Check(agentId, requestTag);
		}

		public void ConfirmCheck(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.CheckupResult checkupResult)
		{
			Channel.ConfirmCheck(agentKey, checkupResult);
		}
	}
}
