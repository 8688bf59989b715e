namespace Net.Tortevik.DorneDex.Web.Client.PrinoraQuickListener
{
	/// <summary>
	/// WCF client of the web service contract IPrinoraQuickListener; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class PrinoraQuickListenerClient : System.ServiceModel.ClientBase<IPrinoraQuickListener>, IPrinoraQuickListener
	{
		public PrinoraQuickListenerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public void Pulse(System.Guid agent)
		{
			Channel.Pulse(agent);
		}

		public System.Threading.Tasks.Task PulseAsync(System.Guid agent)
		{
			return Channel.PulseAsync(agent);
		}
	}
}
