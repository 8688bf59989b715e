namespace Net.Tortevik.DorneDex.Web.Client.MonitoringFolder
{
	/// <summary>
	/// WCF client of the web service contract IMonitoringFolderREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class MonitoringFolderRESTClient : System.ServiceModel.ClientBase<IMonitoringFolderREST>, IMonitoringFolderREST
	{
		public MonitoringFolderRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public RestResponseVoid CleanFolderStatistickREST(string agentKey)
		{
			return Channel.CleanFolderStatistickREST(agentKey);
		}

		public ResponseSyncREST PutFolderStatistickREST(string agentKey, FolderDataInfo[] folderDataInfos)
		{
			return Channel.PutFolderStatistickREST(agentKey, folderDataInfos);
		}
	}
}
