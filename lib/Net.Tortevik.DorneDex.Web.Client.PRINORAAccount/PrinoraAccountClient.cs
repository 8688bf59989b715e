namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// WCF client of the web service contract IPrinoraAccount; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class PrinoraAccountClient : System.ServiceModel.ClientBase<IPrinoraAccount>, IPrinoraAccount
	{
		/// <summary>
		/// All calls share one channel, opened on first use. After a communication error the
		/// channel is faulted and every later call throws, so create a new client.
		/// </summary>
		public PrinoraAccountClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// Calls block until the reply arrives. Service faults surface as FaultException, transport
		/// problems as CommunicationException or TimeoutException.
		/// </summary>
		public AgentInfo RegisterAnonymousAgent(AgentRegistrationInfo agentRegistrationInfo)
		{
			return Channel.RegisterAnonymousAgent(agentRegistrationInfo);
		}

		public AgentInfo RegisterAgent(AgentRegistrationInfo agentRegistrationInfo)
		{
			return Channel.RegisterAgent(agentRegistrationInfo);
		}

		public ResponseInfo SendEmail(EmailInfo emailInfo)
		{
			return Channel.SendEmail(emailInfo);
		}

		public SendEmailListResponseInfo[] SendEmailList(SendEmailListInfo emailInfo)
		{
			return Channel.SendEmailList(emailInfo);
		}

		/// <summary>
		/// A null emailAddress array is sent as a nil element.
		/// </summary>
		public ValidationEmailResultInfo[] ValidateEmails(System.Guid installationId, string[] emailAddress)
		{
			return Channel.ValidateEmails(installationId, emailAddress);
		}

		/// <summary>
		/// Takes only the id. GetAgentPermissions takes a request object, and both return
		/// AgentPermissionDataInfo.
		/// </summary>
		public AgentPermissionDataInfo GetAgentPermission(System.Guid installationId)
		{
			return Channel.GetAgentPermission(installationId);
		}

		public AgentPermissionDataInfo GetAgentPermissions(AgentPermissionRequestDataInfo dataInfo)
		{
			return Channel.GetAgentPermissions(dataInfo);
		}

		public LicenseResponseDataInfo ActivateLicenseKey(LicenseRequestDataInfo licenseRequestDataInfo)
		{
			return Channel.ActivateLicenseKey(licenseRequestDataInfo);
		}

		public LicenseResponseDataInfo RemoveLicenseKey(LicenseRequestDataInfo licenseRequestDataInfo)
		{
			return Channel.RemoveLicenseKey(licenseRequestDataInfo);
		}

		public LicenseResponseDataInfo GetLicense(GetLicenseRequestDataInfo clientInfo)
		{
			return Channel.GetLicense(clientInfo);
		}

		public CheckUpdateInfo GetUpdateInfo(CheckUpdateRequestInfo baseSignedInfo)
		{
			return Channel.GetUpdateInfo(baseSignedInfo);
		}

		public void Uninstall(BaseSignedInfo baseSignedInfo)
		{
			Channel.Uninstall(baseSignedInfo);
		}

		public void SendLogToDevelopers(AdvancedLogDto advancedLogDto)
		{
			Channel.SendLogToDevelopers(advancedLogDto);
		}

		public void SaveAgentSettings(PrinoraAgentSettingsDto dto)
		{
			Channel.SaveAgentSettings(dto);
		}

		public void UploadConfigurationFeature(PrinoraConfigurationFeatureDto dto)
		{
			Channel.UploadConfigurationFeature(dto);
		}
	}
}
