/*
 * Registers and unregisters the local agent. Each operation saves the current status, sets an
 * in-progress status, calls the configuration and account content services, and then reloads
 * through AppController.LoadAsync with withStatus false, so the in-progress status stays until the
 * reload sets the real one. Any exception restores the saved status and is rethrown. The Can
 * methods are guards over the model state, and GetRegistrationStatus turns agent info into
 * Registered or Unregistered.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.App.Ext;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Registration;
using AgentInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo;

namespace DorneDex.App.Context.Controller
{
	public static class AppRegistrationController
	{
		/// <summary>
		/// When the local identifier is active, it is rewritten with removeEncryptionPassword true
		/// and the app is reloaded. Otherwise the method only logs.
		/// </summary>
		public static async Task UnregisterAppAsync(this AppModel app, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. App: \"{1}\"", nameof(UnregisterAppAsync), app);
			var oldRegistrationStatus = app.Machine.RegistrationStatus;
			app.Machine.RegistrationStatus = RegistrationStatus.Unregistering;
			try
			{
				var id = await LocalChannels.CreateConfigurationServiceFactory()
					.UsingAsync<IConfigService, AgentIdentificator>(x => x.GetAgentIdentificator(), ct);

				if (id.IsActive)
				{
					log.Debug("{0}. Unregistering. Id: \"{1}\"", nameof(UnregisterAppAsync), id);
					await LocalChannels.CreateConfigurationServiceFactory()
						.UsingAsync<IConfigService>(x => x.WriteAgentIdentificator(id, removeEncryptionPassword: true), ct);
					await app.LoadAsync(withStatus: false, ct: ct);
				}
				else
					log.Debug("{0}. The app is not active", nameof(UnregisterAppAsync));
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(UnregisterAppAsync));
				app.Machine.RegistrationStatus = oldRegistrationStatus;
				throw;
			}
			log.Debug("{0}. Return", nameof(UnregisterAppAsync));
		}

		public static bool CanUnregisterApp(this AppModel app)
		{
			// True only when the app exists, its status is Registered, and MachineNameEdit is
			// null.
			return app != null && app.Machine.RegistrationStatus == RegistrationStatus.Registered && app.Machine.MachineNameEdit == null;
		}

		/// <summary>
		/// Requires MainSpace to be an AppRegistrationModel. Any other type throws
		/// InvalidOperationException, which the catch turns into a restored status and a rethrow.
		/// </summary>
		public static async Task RegisterAppAsync(this AppModel app, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. Begin. App: \"{1}\".", nameof(RegisterAppAsync), app);

			var oldRegistrationStatus = app.Machine.RegistrationStatus;
			app.Machine.RegistrationStatus = RegistrationStatus.Registering;
			try
			{
				if (app.MainSpace is AppRegistrationModel appRegistration)
				{
					var id = await LocalChannels.CreateConfigurationServiceFactory()
						.UsingAsync<IConfigService, AgentIdentificator>(x => x.GetAgentIdentificator(), ct);
					// The secret key is sent as plain text and is null when none was entered.
					var secretKey = appRegistration.SecretKey?.ToPlainString();

					// For an unregistered identifier, a new agent is created under the entered
					// name with AllowAddIndexToName false. It is then stored locally with
					// encryptionChanged true.
					if (id.IsUnregistered)
					{
						log.Debug("{0}. The app is unregistered. Registering. MachineName: \"{1}\"; Version: \"{2}\".", nameof(RegisterAppAsync), appRegistration.MachineName, app.Version);

						var request = new RegisterAgentRequest
						{
							AgentName = appRegistration.MachineName,
							AgentVersion = app.Version.ToServiceData(),
							AllowAddIndexToName = false
						};

						var agent = await LocalChannels.CreateAccountContentServiceFactory()
							.UsingAsync<IAccountContent, AgentInfo>(x => x.RegisterAgent2(secretKey, request), ct);

						var agentLocalModel = agent.ToLocalData();

						await LocalChannels.CreateConfigurationServiceFactory()
							.UsingAsync<IConfigService>(x => x.WriteAgentInfo(agentLocalModel, encryptionChanged: true), ct);
					}
					else
					{
						log.Debug("{0}. The app is already registered. Update the registration info.", nameof(RegisterAppAsync));
						// All of these calls share one account content channel. Not found
						// registers a new agent. Found but marked deleted by GetShort also
						// registers a new agent. Found but inactive activates it on the server and
						// sets IsActive on the local copy, so the stored info matches.
						var agent = await LocalChannels.CreateAccountContentServiceFactory()
							.UsingAsync<IAccountContent, AgentInfo>(x =>
							{
								var info = x.GetEx(secretKey, id.AgentKey);
								if (info == null)
								{
									log.Debug("{0}. The app not found. Registering. MachineName: \"{1}\"; Version: \"{2}\".", nameof(RegisterAppAsync), appRegistration.MachineName, app.Version);
									var request = new RegisterAgentRequest
									{
										AgentName = appRegistration.MachineName,
										AgentVersion = app.Version.ToServiceData(),
										AllowAddIndexToName = false
									};
									info = x.RegisterAgent2(secretKey, request);
								}
								else
								{
									var agentInfo = x.GetShort(info.AgentKey, info.AgentId);
									if (agentInfo.IsDeleted)
									{
										log.Debug("{0}. The app is deleted. Registering. MachineName: \"{1}\"; Version: \"{2}\".", nameof(RegisterAppAsync), agentInfo.AgentName, app.Version);

										var request = new RegisterAgentRequest
										{
											AgentName = appRegistration.MachineName,
											AgentVersion = app.Version.ToServiceData(),
											AllowAddIndexToName = false
										};
										info = x.RegisterAgent2(secretKey, request);
									}
									else if (!info.IsActive)
									{
										log.Debug("{0}. The app is not active. Activating. AgentKey: \"{1}\".", nameof(RegisterAppAsync), id.AgentKey);
										x.SetIsActive(id.AgentKey, isActive: true);
										info.IsActive = true;
									}
								}
								return info;
							}, ct);

						var agentLocalModel = agent.ToLocalData();

						// A name that differs from the entered one is corrected on the server and
						// in the local model before it is written. For example, a server name
						// "PC-1" with "PC-2" entered sends "PC-2" to UpdateAgentSettings and
						// stores "PC-2" locally.
						if (agent.AgentName != appRegistration.MachineName)
						{
							var agentSettings = new AgentSettings
							{
								AgentId = id.AgentId,
								AgentName = appRegistration.MachineName
							};

							await LocalChannels.CreateAccountContentServiceFactory()
								.UsingAsync<IAccountContent, AgentInfo>(x => x.UpdateAgentSettings(id.AgentKey, agentSettings), ct);

							agentLocalModel.Identificator.AgentName = appRegistration.MachineName;
						}

						await LocalChannels.CreateConfigurationServiceFactory()
							.UsingAsync<IConfigService>(x => x.WriteAgentInfo(agentLocalModel, encryptionChanged: true), ct);
					}

					// Reloads with withStatus false, so Registering stays until the reload sets
					// the actual status.
					await app.LoadAsync(withStatus: false, ct: ct);
				}
				else
					throw new InvalidOperationException($"Unexpected app main space. Current type: \"{app.MainSpace?.GetType()}\". Expected: \"{typeof(AppRegistrationModel)}\".");
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(RegisterAppAsync));
				app.Machine.RegistrationStatus = oldRegistrationStatus;
				throw;
			}

			log.Debug("{0}. Return.", nameof(RegisterAppAsync));
		}

		public static bool CanRegisterApp(this AppModel app)
		{
			// Requires a non-empty secret key and machine name. Any other MainSpace type, or a
			// null app, returns false.
			if (app?.MainSpace is AppRegistrationModel appRegistration)
				return !appRegistration.SecretKey.IsNullOrEmpty() && !string.IsNullOrEmpty(appRegistration.MachineName);

			return false;
		}

		internal static RegistrationStatus GetRegistrationStatus(AgentInfo agent)
		{
			// A null agent, or an IsActive that is false or null, gives Unregistered. Only
			// IsActive true gives Registered.
			return agent?.IsActive == true ? RegistrationStatus.Registered : RegistrationStatus.Unregistered;
		}

		static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
