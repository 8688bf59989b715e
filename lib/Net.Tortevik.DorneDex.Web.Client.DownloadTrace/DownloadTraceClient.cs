namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// WCF client of the web service contract IDownloadTrace; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class DownloadTraceClient : System.ServiceModel.ClientBase<IDownloadTrace>, IDownloadTrace
	{
		/// <summary>
		/// The binding and address must match the service's. The channel is created and opened on
		/// the first call through Channel.
		/// </summary>
		public DownloadTraceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadRunParameters BeginDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadBeginInfo beginInfo)
		{
			// Every call forwards agentKey unchanged. After a communication error the client can
			// be Faulted: abort it rather than closing it, and build a new one.
			return Channel.BeginDownload(agentKey, beginInfo);
		}

		public void EndDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadEndInfo endInfo)
		{
			Channel.EndDownload(agentKey, endInfo);
		}

		public Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileRunParameters BeginFileDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileBeginInfo beginInfo)
		{
			return Channel.BeginFileDownload(agentKey, beginInfo);
		}

		public void TraceDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadProgressInfo progressInfo)
		{
			Channel.TraceDownload(agentKey, progressInfo);
		}

		public void EndFileDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileEndInfo endInfo)
		{
			Channel.EndFileDownload(agentKey, endInfo);
		}
	}
}
