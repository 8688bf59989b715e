using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace DorneDex.Agent.Config.Model
{
	/// <summary>
	/// The agent's settings as the window shows them: its service, its registration and the agent
	/// the service runs as. AgentSettingsController fills it from the service.
	/// </summary>
	public class AgentSettings : NotifyModel
	{
		private RegistrationStatus _registrationStatus = RegistrationStatus.Loading;
		private string _agentName;
		private string _accountName;
		private ProductVersion _productVersion;
		private string _message;
		private Severity _messageSeverity;

		public AgentSettings()
		{
			ServiceModel = new ServiceModel();
		}

		public ServiceModel ServiceModel { get; }

		public RegistrationStatus RegistrationStatus
		{
			get { return _registrationStatus; }
			set { Set(ref _registrationStatus, value); }
		}

		public string AgentName
		{
			get { return _agentName; }
			set { Set(ref _agentName, value); }
		}

		public string AccountName
		{
			get { return _accountName; }
			set { Set(ref _accountName, value); }
		}

		public ProductVersion ProductVersion
		{
			get { return _productVersion; }
			set { Set(ref _productVersion, value); }
		}

		/// <summary>
		/// Last message to the user (an error of the last call, or a notice), with its weight.
		/// </summary>
		public string Message
		{
			get { return _message; }
			set { Set(ref _message, value); }
		}

		public Severity MessageSeverity
		{
			get { return _messageSeverity; }
			set { Set(ref _messageSeverity, value); }
		}

		/// <summary>
		/// Asks the service for its version over the local configuration channel (one call, the
		/// channel closed after).
		/// </summary>
		public static ProductVersion GetProductVersionSimple()
		{
			var factory = LocalChannels.CreateConfigurationServiceFactory();
			try
			{
				return factory.UsingF(s => s.GetProductVersion());
			}
			finally
			{
				factory.CloseClient(System.TimeSpan.FromSeconds(10));
			}
		}
	}
}
