namespace Net.Tortevik.DorneDex.Web.Client.ClientContent
{
	/// <summary>
	/// Contract of the web service's client content (SOAP): the agent's job credentials as the web
	/// service lists them (names and ids, no secrets).
	/// </summary>
	[System.ServiceModel.ServiceContract(ConfigurationName = "ClientContent.IClientContent")]
	public interface IClientContent
	{
		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IClientContent/SaveJobCredentials", ReplyAction = "http://tempuri.org/IClientContent/SaveJobCredentialsResponse")]
		long SaveJobCredentials(string agentKey, JobCredentialsInfo info);

		[System.ServiceModel.OperationContract(Action = "http://tempuri.org/IClientContent/DeleteJobCredentials", ReplyAction = "http://tempuri.org/IClientContent/DeleteJobCredentialsResponse")]
		void DeleteJobCredentials(string agentKey, long jobCredentialsId);
	}
}
