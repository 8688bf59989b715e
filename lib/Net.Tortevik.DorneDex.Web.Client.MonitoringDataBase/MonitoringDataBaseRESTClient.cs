namespace Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase
{
	/// <summary>
	/// WCF client of the web service contract IMonitoringDataBaseREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class MonitoringDataBaseRESTClient : System.ServiceModel.ClientBase<IMonitoringDataBaseREST>, IMonitoringDataBaseREST
	{
		public MonitoringDataBaseRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public RestResponseVoid PutStatisicDataBaseREST(string agentKey, string dataOfDataBase)
		{
			return Channel.PutStatisicDataBaseREST(agentKey, dataOfDataBase);
		}

		public RestResponseVoid NotifyAboutBadConnectionWithDbmsREST(string agentKey, StateDbmsInfo[] stateDbmsInfos)
		{
			return Channel.NotifyAboutBadConnectionWithDbmsREST(agentKey, stateDbmsInfos);
		}

		public RestResponseBool GetSignOfNotifyAboutBadConnectionWithDbmsREST(string agentKey)
		{
			return Channel.GetSignOfNotifyAboutBadConnectionWithDbmsREST(agentKey);
		}
	}
}
