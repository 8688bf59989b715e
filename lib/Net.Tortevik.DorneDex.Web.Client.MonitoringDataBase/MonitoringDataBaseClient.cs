namespace Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase
{
	/// <summary>
	/// WCF client of the web service contract IMonitoringDataBase; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class MonitoringDataBaseClient : System.ServiceModel.ClientBase<IMonitoringDataBase>, IMonitoringDataBase
	{
		public MonitoringDataBaseClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// Blocks until the service answers or the binding timeout expires. That timeout is two
		/// minutes unless ServiceProvider.Timeout was changed.
		/// </summary>
		public void PutStatisicDataBase(string agentKey, string dataOfDataBase)
		{
			Channel.PutStatisicDataBase(agentKey, dataOfDataBase);
		}

		public void NotifyAboutBadConnectionWithDbms(string agentKey, StateDbmsInfo[] stateDbmsInfos)
		{
			Channel.NotifyAboutBadConnectionWithDbms(agentKey, stateDbmsInfos);
		}

		/// <summary>
		/// A communication error throws rather than returning false.
		/// </summary>
		public bool GetSignOfNotifyAboutBadConnectionWithDbms(string agentKey)
		{
			return Channel.GetSignOfNotifyAboutBadConnectionWithDbms(agentKey);
		}
	}
}
