namespace Net.Tortevik.DorneDex.Web.Client.Sender
{
	/// <summary>
	/// WCF client of the web service contract ISender; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class SenderClient : System.ServiceModel.ClientBase<ISender>, ISender
	{
		public SenderClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// The returned DataMessageRef is the type that CancelMessage, ReceiverClient.GetMessage
		/// and RestoreTraceClient.GetInfoByMessage take.
		/// </summary>
		public Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef SendMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage message)
		{
			return Channel.SendMessage(agentKey, message);
		}

		/// <summary>
		/// Returns no refs, so messages sent this way cannot be cancelled or looked up through this
		/// client.
		/// </summary>
		public void SendMessages(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage[] messages)
		{
			Channel.SendMessages(agentKey, messages);
		}

		public Net.Tortevik.DorneDex.Messages.Client.Core.MessageCancelResult CancelMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef messageRef, bool cancelProcess)
		{
			return Channel.CancelMessage(agentKey, messageRef, cancelProcess);
		}
	}
}
