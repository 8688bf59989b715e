namespace Net.Tortevik.DorneDex.Web.Client.Logging
{
	/// <summary>
	/// WCF client of the web service contract ILoggingREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class LoggingRESTClient : System.ServiceModel.ClientBase<ILoggingREST>, ILoggingREST
	{
		public LoggingRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public RestResponseVoid UploadLogChunkREST(string agentKey, LogInfo logInfo)
		{
			return Channel.UploadLogChunkREST(agentKey, logInfo);
		}

		public RestResponseVoid UploadFileChunkREST(string agentKey, FileChunkInfoDto chunkInfo)
		{
			return Channel.UploadFileChunkREST(agentKey, chunkInfo);
		}

		public RestResponseVoid SendLogToDevelopersREST(string agentKey, SendLogInfoDto logInfo)
		{
			return Channel.SendLogToDevelopersREST(agentKey, logInfo);
		}
	}
}
