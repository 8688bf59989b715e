namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// WCF client of the web service contract IAccountContentREST; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class AccountContentRESTClient : System.ServiceModel.ClientBase<IAccountContentREST>, IAccountContentREST
	{
		/// <summary>
		/// Unlike the SOAP client, most calls here return a wrapper, not the bare value or void.
		/// </summary>
		public AccountContentRESTClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// Name and version are passed separately here. IAccountContent has no counterpart of this
		/// call.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST RegisterAgentREST(string secretKey, string agentName, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentVersion agentVersion)
		{
			return Channel.RegisterAgentREST(secretKey, agentName, agentVersion);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST RegisterAgent2REST(string secretKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.RegisterAgentRequestDto requestInfo)
		{
			return Channel.RegisterAgent2REST(secretKey, requestInfo);
		}

		/// <summary>
		/// RestResponseVoid carries IsSuccess and ErrorMessage, so a call can return normally and
		/// still report failure. Check IsSuccess before assuming the change took effect.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid UpdateAgentSettingsREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentSettings settings)
		{
			return Channel.UpdateAgentSettingsREST(agentKey, settings);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST UpdateAgentSettings2REST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentSettings settings)
		{
			return Channel.UpdateAgentSettings2REST(agentKey, settings);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST GetREST(string agentKey)
		{
			return Channel.GetREST(agentKey);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentShortInfoREST GetShortREST(string agentKey, int agentId)
		{
			return Channel.GetShortREST(agentKey, agentId);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST GetExREST(string secretKey, string agentKey)
		{
			return Channel.GetExREST(secretKey, agentKey);
		}

		/// <summary>
		/// Argument order is agentId then agentKey, the reverse of GetShortREST.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid RemoveAgentREST(int agentId, string agentKey)
		{
			return Channel.RemoveAgentREST(agentId, agentKey);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid UpdateAgentREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentVersion agentVersion)
		{
			return Channel.UpdateAgentREST(agentKey, agentVersion);
		}

		/// <summary>
		/// The bool comes inside RestResponseBool, not as a bare return value as in GetIsActive.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseBool GetIsActiveREST(string agentKey)
		{
			return Channel.GetIsActiveREST(agentKey);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid SetIsActiveREST(string agentKey, bool isActive)
		{
			return Channel.SetIsActiveREST(agentKey, isActive);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentProfileREST GetProfileREST(string agentKey, int localVersion)
		{
			return Channel.GetProfileREST(agentKey, localVersion);
		}

		/// <summary>
		/// Returns a wrapper type where the SOAP contract returns FeatureInfo[].
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.FeatureInfosREST GetFeaturesREST(string agentKey)
		{
			return Channel.GetFeaturesREST(agentKey);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.PrivateLabelInfoREST GetPrivateLabelREST(string agentKey)
		{
			return Channel.GetPrivateLabelREST(agentKey);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid UpdateAgentConnectionREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentConnectionInfo connectionInfo)
		{
			return Channel.UpdateAgentConnectionREST(agentKey, connectionInfo);
		}

		/// <summary>
		/// GetPlanREST and CheckUpdateStatusREST have no counterpart in IAccountContent. On SOAP,
		/// the plan arrives only inside AgentProfile.Plan.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.PlanInfoREST GetPlanREST(string agentKey)
		{
			return Channel.GetPlanREST(agentKey);
		}

		public Net.Tortevik.DorneDex.Web.Client.AccountContent.CheckUpdateResultREST CheckUpdateStatusREST(string agentKey)
		{
			return Channel.CheckUpdateStatusREST(agentKey);
		}

		/// <summary>
		/// SOAP's CheckUpdateStatus2 returns UpdateResultDto, and this call returns
		/// CheckUpdateResultREST. The two results are separate types.
		/// </summary>
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.CheckUpdateResultREST CheckUpdateStatus2REST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.CheckUpdateRequestInfo requestInfo)
		{
			return Channel.CheckUpdateStatus2REST(agentKey, requestInfo);
		}
	}
}
