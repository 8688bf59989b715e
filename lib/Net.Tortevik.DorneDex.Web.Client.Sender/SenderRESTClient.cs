namespace Net.Tortevik.DorneDex.Web.Client.Sender
{
	/// <summary>
	/// WCF client of the web service contract ISenderREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class SenderRESTClient : System.ServiceModel.ClientBase<ISenderREST>, ISenderREST
	{
		public SenderRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public DataMessageRefREST SendMessageREST(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage message)
		{
			return Channel.SendMessageREST(agentKey, message);
		}

		public RestResponseVoid SendMessagesREST(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage[] messages)
		{
			return Channel.SendMessagesREST(agentKey, messages);
		}

		public MessageCancelResultREST CancelMessageREST(string agentKey, string messageId, bool cancelProcess)
		{
			return Channel.CancelMessageREST(agentKey, messageId, cancelProcess);
		}
	}
}
