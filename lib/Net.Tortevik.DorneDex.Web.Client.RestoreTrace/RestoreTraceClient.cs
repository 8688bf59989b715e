namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// WCF client of the web service contract IRestoreTrace; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class RestoreTraceClient : System.ServiceModel.ClientBase<IRestoreTrace>, IRestoreTrace
	{
		/// <summary>
		/// Forwards each call to ClientBase.Channel; a faulted channel makes every later call
		/// throw.
		/// </summary>
		public RestoreTraceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// The only call that yields a RestoreId; TraceRestore, PingRestore and EndRestore each
		/// take an info that carries one.
		/// </summary>
		public RestoreRunParameters BeginRestore(string agentKey, RestoreBeginInfo beginInfo)
		{
			return Channel.BeginRestore(agentKey, beginInfo);
		}

		public void TraceRestore(string agentKey, RestoreProgressInfo progressInfo)
		{
			Channel.TraceRestore(agentKey, progressInfo);
		}

		public void EndRestore(string agentKey, RestoreEndInfo endInfo)
		{
			Channel.EndRestore(agentKey, endInfo);
		}

		public RestoreInfo GetInfoByMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef messageRef)
		{
			return Channel.GetInfoByMessage(agentKey, messageRef);
		}

		/// <summary>
		/// Null when the service sends no element, even if no items match.
		/// </summary>
		public RestoreItemInfo[] GetRestoreItems(string agentKey, RestoreListRequest request)
		{
			return Channel.GetRestoreItems(agentKey, request);
		}

		public RestoreItemInfo GetRestoreItem(string agentKey, RestoreItemRequest request)
		{
			return Channel.GetRestoreItem(agentKey, request);
		}

		public void PingRestore(string agentKey, RestorePingInfo info)
		{
			Channel.PingRestore(agentKey, info);
		}
	}
}
