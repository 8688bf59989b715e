using System;
using System.ServiceProcess;
using NLog;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using DorneDex.Agent.Config.Model;
using ProductInfo = Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace DorneDex.Agent.Config.Controller
{
	/// <summary>
	/// Fills the agent's settings model: the NT service's state from the service manager, and,
	/// while the service runs, the agent's registration and the product's version from the
	/// configuration service (LocalChannels).
	/// </summary>
	public class AgentSettingsController
	{
		private readonly AgentSettings _settings;
		private readonly Func<string, ServiceControllerStatus?> _serviceStatus;

		public AgentSettingsController(AgentSettings settings)
			: this(settings, QueryServiceStatus)
		{
		}

		/// <param name="serviceStatus">Gives the state of the named service (null: not installed).</param>
		public AgentSettingsController(AgentSettings settings, Func<string, ServiceControllerStatus?> serviceStatus)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_serviceStatus = serviceStatus ?? throw new ArgumentNullException(nameof(serviceStatus));
		}

		/// <summary>
		/// Reads the service's state, then the registration when it runs; an offline service
		/// leaves the registration NtServiceOffline.
		/// </summary>
		public void Refresh()
		{
			var service = _settings.ServiceModel;
			if (string.IsNullOrEmpty(service.ServiceName))
				service.ServiceName = ProductInfo.ProductProvider.EnvironmentInfo.NtServiceName;

			service.ServiceStatus = _serviceStatus(service.ServiceName);

			if (!service.IsRunning)
			{
				_settings.RegistrationStatus = RegistrationStatus.NtServiceOffline;
				return;
			}

			_settings.RegistrationStatus = RegistrationStatus.Loading;
			try
			{
				var factory = LocalChannels.CreateConfigurationServiceFactory();
				try
				{
					var identificator = factory.UsingF(s => s.GetAgentIdentificator());
					ApplyIdentificator(_settings, identificator);
					_settings.ProductVersion = factory.UsingF(s => s.GetProductVersion());
				}
				finally
				{
					factory.CloseClient(TimeSpan.FromSeconds(10));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "{0}", nameof(Refresh));
				_settings.RegistrationStatus = RegistrationStatus.Error;
				_settings.Message = ex.GetFullMessage();
				_settings.MessageSeverity = Severity.Error;
			}
		}

		/// <summary>
		/// The agent's registration as the service holds it: none or without a key is
		/// unregistered, an active agent with a key is registered, an inactive one is an error.
		/// </summary>
		public static void ApplyIdentificator(AgentSettings settings, AgentIdentificator identificator)
		{
			if (identificator == null || string.IsNullOrEmpty(identificator.AgentKey))
			{
				settings.RegistrationStatus = RegistrationStatus.Unregistered;
				settings.AgentName = identificator?.AgentName;
				settings.AccountName = null;
				return;
			}

			settings.AgentName = identificator.AgentName;
			settings.AccountName = identificator.AccountInfo?.AccountName;
			settings.RegistrationStatus = identificator.IsActive ? RegistrationStatus.Registered : RegistrationStatus.Error;
			settings.Message = null;
			settings.MessageSeverity = Severity.None;
		}

		private static ServiceControllerStatus? QueryServiceStatus(string serviceName)
		{
			try
			{
				using (var controller = new ServiceController(serviceName))
					return controller.Status;
			}
			catch (InvalidOperationException)
			{
				// Not installed, or the service manager can't be asked.
				return null;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
