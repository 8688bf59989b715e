namespace Net.Tortevik.DorneDex.Web.Client.ClientContent
{
	/// <summary>
	/// WCF client of the web service contract IClientContent; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class ClientContentClient : System.ServiceModel.ClientBase<IClientContent>, IClientContent
	{
		public ClientContentClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public long SaveJobCredentials(string agentKey, JobCredentialsInfo info)
		{
			return Channel.SaveJobCredentials(agentKey, info);
		}

		public void DeleteJobCredentials(string agentKey, long jobCredentialsId)
		{
			Channel.DeleteJobCredentials(agentKey, jobCredentialsId);
		}
	}
}
