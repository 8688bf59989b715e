namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// WCF client of the web service contract IDownloadTraceREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class DownloadTraceRESTClient : System.ServiceModel.ClientBase<IDownloadTraceREST>, IDownloadTraceREST
	{
		public DownloadTraceRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadRunMinREST BeginDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadBeginInfo beginInfo)
		{
			return Channel.BeginDownloadREST(agentKey, beginInfo);
		}

		public Net.Tortevik.DorneDex.Web.Client.DownloadTrace.RestResponseVoid EndDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadEndInfo endInfo)
		{
			return Channel.EndDownloadREST(agentKey, endInfo);
		}

		public Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadRunFileREST BeginFileDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileBeginInfo beginInfo)
		{
			return Channel.BeginFileDownloadREST(agentKey, beginInfo);
		}

		public Net.Tortevik.DorneDex.Web.Client.DownloadTrace.RestResponseVoid TraceDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadProgressInfo progressInfo)
		{
			return Channel.TraceDownloadREST(agentKey, progressInfo);
		}

		public Net.Tortevik.DorneDex.Web.Client.DownloadTrace.RestResponseVoid EndFileDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileEndInfo endInfo)
		{
			return Channel.EndFileDownloadREST(agentKey, endInfo);
		}
	}
}
