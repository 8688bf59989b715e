namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Contract of the web service's account content (SOAP): the agent's registration, settings,
	/// profile, features, private label and update check.
	/// </summary>
	[System.ServiceModel.ServiceContract(ConfigurationName = "AccountContent.IAccountContent")]
	public interface IAccountContent
	{
		/// <summary>
		/// Messages are matched by these Action strings, not method names, and parameter names
		/// become element names. Change neither without changing the service. ConfigurationName is
		/// the name config files use for this contract.
		/// </summary>
		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/RegisterAgent2", ReplyAction = "http://tempuri.org/IAccountContent/RegisterAgent2Response")]
		AgentInfo RegisterAgent2(string secretKey, RegisterAgentRequestDto requestInfo);

		/// <summary>
		/// Void operations still have a ReplyAction, so they wait for the reply and service faults
		/// arrive as exceptions. Version 2 returns the updated AgentInfo.
		/// </summary>
		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/UpdateAgentSettings", ReplyAction = "http://tempuri.org/IAccountContent/UpdateAgentSettingsResponse")]
		void UpdateAgentSettings(string agentKey, AgentSettings settings);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/UpdateAgentSettings2", ReplyAction = "http://tempuri.org/IAccountContent/UpdateAgentSettings2Response")]
		AgentInfo UpdateAgentSettings2(string agentKey, AgentSettings settings);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/Get", ReplyAction = "http://tempuri.org/IAccountContent/GetResponse")]
		AgentInfo Get(string agentKey);

		/// <summary>
		/// Takes the agent key plus an id, so it can look up another agent.
		/// </summary>
		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/GetShort", ReplyAction = "http://tempuri.org/IAccountContent/GetShortResponse")]
		AgentShortInfo GetShort(string agentKey, int agentId);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/GetEx", ReplyAction = "http://tempuri.org/IAccountContent/GetExResponse")]
		AgentInfo GetEx(string secretKey, string agentKey);

		/// <summary>
		/// agentId comes before agentKey here, unlike GetShort.
		/// </summary>
		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/RemoveAgent", ReplyAction = "http://tempuri.org/IAccountContent/RemoveAgentResponse")]
		void RemoveAgent(int agentId, string agentKey);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/UpdateAgent", ReplyAction = "http://tempuri.org/IAccountContent/UpdateAgentResponse")]
		void UpdateAgent(string agentKey, AgentVersion agentVersion);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/GetIsActive", ReplyAction = "http://tempuri.org/IAccountContent/GetIsActiveResponse")]
		bool GetIsActive(string agentKey);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/SetIsActive", ReplyAction = "http://tempuri.org/IAccountContent/SetIsActiveResponse")]
		void SetIsActive(string agentKey, bool isActive);

		/// <summary>
		/// localVersion is sent to the service with the request.
		/// </summary>
		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/GetProfile", ReplyAction = "http://tempuri.org/IAccountContent/GetProfileResponse")]
		AgentProfile GetProfile(string agentKey, int localVersion);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/GetFeatures", ReplyAction = "http://tempuri.org/IAccountContent/GetFeaturesResponse")]
		FeatureInfo[] GetFeatures(string agentKey);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/GetPrivateLabel", ReplyAction = "http://tempuri.org/IAccountContent/GetPrivateLabelResponse")]
		PrivateLabelInfo GetPrivateLabel(string agentKey);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/UpdateAgentConnection", ReplyAction = "http://tempuri.org/IAccountContent/UpdateAgentConnectionResponse")]
		void UpdateAgentConnection(string agentKey, AgentConnectionInfo connectionInfo);

		/// <summary>
		/// Only the "2" check exists in this contract, taking a request object.
		/// </summary>
		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IAccountContent/CheckUpdateStatus2", ReplyAction = "http://tempuri.org/IAccountContent/CheckUpdateStatus2Response")]
		UpdateResultDto CheckUpdateStatus2(string agentKey, CheckUpdateRequestInfo requestInfo);
	}
}
