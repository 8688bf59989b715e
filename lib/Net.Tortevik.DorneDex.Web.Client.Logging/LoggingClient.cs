namespace Net.Tortevik.DorneDex.Web.Client.Logging
{
	/// <summary>
	/// WCF client of the web service contract ILogging; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class LoggingClient : System.ServiceModel.ClientBase<ILogging>, ILogging
	{
		public LoggingClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public void UploadLogChunk(string agentKey, string agentId, LogInfo logInfo)
		{
			Channel.UploadLogChunk(agentKey, agentId, logInfo);
		}

		public void UploadFileChunk(string agentKey, FileChunkInfoDto chunkInfo)
		{
			Channel.UploadFileChunk(agentKey, chunkInfo);
		}

		public void SendLogToDevelopers(string agentKey, SendLogInfoDto logInfo)
		{
			Channel.SendLogToDevelopers(agentKey, logInfo);
		}
	}
}
