namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// WCF client of the web service contract IRestoreTraceREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class RestoreTraceRESTClient : System.ServiceModel.ClientBase<IRestoreTraceREST>, IRestoreTraceREST
	{
		public RestoreTraceRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public RestoreRunMinREST BeginRestoreREST(string agentKey, RestoreBeginInfo beginInfo)
		{
			return Channel.BeginRestoreREST(agentKey, beginInfo);
		}

		public RestResponseVoid TraceRestoreREST(string agentKey, RestoreProgressInfo progressInfo)
		{
			return Channel.TraceRestoreREST(agentKey, progressInfo);
		}

		public RestResponseVoid EndRestoreREST(string agentKey, RestoreEndInfo endInfo)
		{
			return Channel.EndRestoreREST(agentKey, endInfo);
		}

		public RestoreRunREST GetInfoByMessageREST(string agentKey, string messageId)
		{
			return Channel.GetInfoByMessageREST(agentKey, messageId);
		}

		public RestoreRunItemsREST GetRestoreItemsREST(string agentKey, RestoreListRequest request)
		{
			return Channel.GetRestoreItemsREST(agentKey, request);
		}

		public RestoreRunItemREST GetRestoreItemREST(string agentKey, RestoreItemRequest request)
		{
			return Channel.GetRestoreItemREST(agentKey, request);
		}

		public RestResponseVoid PingRestoreREST(string agentKey, RestorePingInfo info)
		{
			return Channel.PingRestoreREST(agentKey, info);
		}
	}
}
