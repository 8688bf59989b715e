namespace Net.Tortevik.DorneDex.Web.Client.ClientTrace
{
	/// <summary>
	/// WCF client of the web service contract IClientTrace; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class ClientTraceClient : System.ServiceModel.ClientBase<IClientTrace>, IClientTrace
	{
		public ClientTraceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public void TraceEvent(string agentKey, Net.Tortevik.DorneDex.Web.Client.ClientTrace.WinEventLogRecord logRecord)
		{
			Channel.TraceEvent(agentKey, logRecord);
		}
	}
}
