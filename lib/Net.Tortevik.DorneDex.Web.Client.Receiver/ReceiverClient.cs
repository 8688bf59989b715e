namespace Net.Tortevik.DorneDex.Web.Client.Receiver
{
	/// <summary>
	/// WCF client of the web service contract IReceiver; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class ReceiverClient : System.ServiceModel.ClientBase<IReceiver>, IReceiver
	{
		/// <summary>
		/// Every call goes through ClientBase.Channel. Once that channel faults, later calls on
		/// this client throw, so a new client is needed.
		/// </summary>
		public ReceiverClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// Each method only forwards to the channel; arguments, including requestTag, are passed
		/// unchanged and service faults come back as exceptions.
		/// </summary>
		public DataMessagesPackage Get(string agentKey, string requestTag)
		{
			return Channel.Get(agentKey, requestTag);
		}

		public DataMessagesPackage GetSimple(Net.Tortevik.DorneDex.Messages.Client.Core.MessageRequestPackage request, string requestTag)
		{
			return Channel.GetSimple(request, requestTag);
		}

		public DataMessagesPackage GetSingle(Net.Tortevik.DorneDex.Messages.Client.Core.SingleMessageRequestPackage request, string requestTag)
		{
			return Channel.GetSingle(request, requestTag);
		}

		public DataMessagesPackage GetMulti(Net.Tortevik.DorneDex.Messages.Client.Core.MultiMessageRequestPackage request, string requestTag)
		{
			return Channel.GetMulti(request, requestTag);
		}

		/// <summary>
		/// Returns nothing, so the caller learns of failure only through an exception.
		/// </summary>
		public void Confirm(string agentKey, long[] messageIds)
		{
			Channel.Confirm(agentKey, messageIds);
		}

		public Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage GetMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef messageRef)
		{
			return Channel.GetMessage(agentKey, messageRef);
		}
	}
}
