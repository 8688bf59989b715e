namespace Net.Tortevik.DorneDex.Web.Client.MonitoringFolder
{
	/// <summary>
	/// WCF client of the web service contract IMonitoringFolder; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class MonitoringFolderClient : System.ServiceModel.ClientBase<IMonitoringFolder>, IMonitoringFolder
	{
		public MonitoringFolderClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public void CleanFolderStatistick(string agentKey)
		{
			Channel.CleanFolderStatistick(agentKey);
		}

		public ResponseSync PutFolderStatistick(string agentKey, FolderDataInfo[] folderDataInfos)
		{
			return Channel.PutFolderStatistick(agentKey, folderDataInfos);
		}
	}
}
