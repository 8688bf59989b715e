using System.ServiceModel;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Defs.Model;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	/// <summary>
	/// The account content service of the agent: its registration, profile, features and update
	/// information, served by the back end over the local channel (LocalChannels) and handed on to
	/// the web service.
	/// </summary>
	[ServiceContract]
	public interface IAccountContent
	{
		[OperationContract]
		AgentInfo RegisterAgent2(string secretKey, RegisterAgentRequest request);

		[OperationContract]
		AgentInfo RegisterAnonymousAgent(AgentRegistrationInfo agentRegistrationInfo, bool useAttempts);

		[OperationContract]
		string ResetData();

		[OperationContract]
		AgentInfo UpdateAgentSettings(string agentKey, AgentSettings settings);

		[OperationContract]
		ResponseInfo<AgentInfo> Get(string agentKey, string password);

		[OperationContract]
		AgentShortInfo GetShort(string agentKey, int agentId);

		[OperationContract]
		AgentInfo GetEx(string secretKey, string agentKey);

		[OperationContract]
		void RemoveAgent(int agentId, string agentKey);

		[OperationContract]
		void UpdateAgent(string agentKey, AgentVersion agentVersion);

		[OperationContract]
		bool GetIsActive(string agentKey);

		[OperationContract]
		void SetIsActive(string agentKey, bool isActive);

		[OperationContract]
		AgentProfile GetProfile(string agentKey, int localVersion);

		[OperationContract]
		FeatureInfo[] GetFeatures(string agentKey);

		[OperationContract]
		PrivateLabelInfo GetPrivateLabel(string agentKey);

		[OperationContract]
		void UpdateAgentConnection(string agentKey, AgentConnectionInfo connectionInfo);

		[OperationContract]
		UpdateDataInfo GetUpdateInfo(string mode);
	}
}
