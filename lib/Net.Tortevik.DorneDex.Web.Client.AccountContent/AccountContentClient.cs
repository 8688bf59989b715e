namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// WCF client of the web service contract IAccountContent; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class AccountContentClient : System.ServiceModel.ClientBase<IAccountContent>, IAccountContent
	{
		/// <summary>
		/// Each method only forwards to Channel. Communication or service faults reach the caller
		/// as WCF exceptions, and a faulted client has to be replaced, not reused.
		/// </summary>
		public AccountContentClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// Registration is keyed by the secret key. The other calls use the agent key it returns.
		/// </summary>
		public AgentInfo RegisterAgent2(string secretKey, RegisterAgentRequestDto requestInfo)
		{
			return Channel.RegisterAgent2(secretKey, requestInfo);
		}

		public void UpdateAgentSettings(string agentKey, AgentSettings settings)
		{
			Channel.UpdateAgentSettings(agentKey, settings);
		}

		public AgentInfo UpdateAgentSettings2(string agentKey, AgentSettings settings)
		{
			return Channel.UpdateAgentSettings2(agentKey, settings);
		}

		public AgentInfo Get(string agentKey)
		{
			return Channel.Get(agentKey);
		}

		public AgentShortInfo GetShort(string agentKey, int agentId)
		{
			return Channel.GetShort(agentKey, agentId);
		}

		/// <summary>
		/// Takes both keys, secret first.
		/// </summary>
		public AgentInfo GetEx(string secretKey, string agentKey)
		{
			return Channel.GetEx(secretKey, agentKey);
		}

		/// <summary>
		/// Argument order is agentId then agentKey, the reverse of GetShort.
		/// </summary>
		public void RemoveAgent(int agentId, string agentKey)
		{
			Channel.RemoveAgent(agentId, agentKey);
		}

		public void UpdateAgent(string agentKey, AgentVersion agentVersion)
		{
			Channel.UpdateAgent(agentKey, agentVersion);
		}

		public bool GetIsActive(string agentKey)
		{
			return Channel.GetIsActive(agentKey);
		}

		public void SetIsActive(string agentKey, bool isActive)
		{
			Channel.SetIsActive(agentKey, isActive);
		}

		/// <summary>
		/// The profile's own Version is an int, the same type as localVersion.
		/// </summary>
		public AgentProfile GetProfile(string agentKey, int localVersion)
		{
			return Channel.GetProfile(agentKey, localVersion);
		}

		public FeatureInfo[] GetFeatures(string agentKey)
		{
			return Channel.GetFeatures(agentKey);
		}

		public PrivateLabelInfo GetPrivateLabel(string agentKey)
		{
			return Channel.GetPrivateLabel(agentKey);
		}

		public void UpdateAgentConnection(string agentKey, AgentConnectionInfo connectionInfo)
		{
			Channel.UpdateAgentConnection(agentKey, connectionInfo);
		}

		public UpdateResultDto CheckUpdateStatus2(string agentKey, CheckUpdateRequestInfo requestInfo)
		{
			return Channel.CheckUpdateStatus2(agentKey, requestInfo);
		}
	}
}
