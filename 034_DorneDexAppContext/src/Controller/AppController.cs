/*
 * Extension methods that fill an app model from a local configuration service and an account
 * content service, both reached through LocalChannels factories. LoadAsync first checks the NT
 * service state and only queries the services when it is running: it reads the version, then the
 * agent identifier, then the agent info for the app password. The response code picks the
 * registration status, and LoadProperties then maps that status onto Title and Description.
 * Settings are read as one AppSettingsInfo that is split across four sub-models, and they are
 * saved back in one call. CheckForUpdateAsync copies update data onto the app.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.App.Settings;
using DorneDex.App.Context.Model.App.Settings.Ext;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Registration;
using AgentInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo;

namespace DorneDex.App.Context.Controller
{
	public static class AppController
	{
		/// <summary>
		/// Entry point for reloading the app. Passing withStatus false skips the Loading status, so
		/// a caller that has already set a status such as Registering keeps it until a branch below
		/// replaces it.
		/// </summary>
		public static async Task LoadAsync(this AppModel app, bool withStatus = true, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. Begin. App: \"{1}\"; WithStatus: \"{2}\".", nameof(LoadAsync), app, withStatus);
			if (withStatus)
				app.Machine.RegistrationStatus = RegistrationStatus.Loading;
			try
			{
				// ServiceExists is nullable. Null means the service info is not known yet, and the
				// status is then left as it was (Loading when withStatus is true) when
				// LoadProperties runs.
				var ntServiceExists = app.NtService.ServiceExists;
				if (!ntServiceExists.HasValue)
					log.Debug("{0}. NT Service info is not loaded.", nameof(LoadAsync));
				else if (ntServiceExists.Value)
				{
					var ntServiceStatus = app.NtService.ServiceStatus;
					log.Debug("{0}. ServiceStatus: \"{1}\".", nameof(LoadAsync), ntServiceStatus);

					// A null ServiceStatus is handled the same way as a stopped service.
					if (ntServiceStatus is null)
					{
						log.Debug("{0}. Set stopped service status.", nameof(LoadAsync));
						app.Machine.RegistrationStatus = RegistrationStatus.NtServiceOffline;
					}
					else
					{
						log.Debug("{0}. Load app configuration.", nameof(LoadAsync));

						// The services are queried only while the service is Running. Any other
						// state, such as StartPending or Paused, counts as offline.
						if (ntServiceStatus.Value == ServiceControllerStatus.Running)
						{
							app.Version = await GetVersionAsync(ct);

							// The agent key read from the local configuration is needed for the
							// account lookup below, so these two calls must stay in this order.
							var aid = await LocalChannels.CreateConfigurationServiceFactory()
								.UsingAsync<IConfigService, AgentIdentificator>(x => x.GetAgentIdentificator(), ct);

							var r = await LocalChannels.CreateAccountContentServiceFactory()
								.UsingAsync<IAccountContent, ResponseInfo<AgentInfo>>(x => x.Get(aid.AgentKey, app.AppPassword?.ToPlainString()), ct);
							switch (r.Code)
							{
								case ResponseCode.InvalidPassword:
									app.Machine.RegistrationStatus = RegistrationStatus.InvalidPassword;
									break;

								case ResponseCode.ServerMaintenance:
									// Waits a random 500 to 1499 ms, because Next excludes its
									// upper bound, before reporting maintenance. Cancelling ct
									// here throws into the catch below.
									await Task.Delay(TimeSpan.FromMilliseconds(new Random().Next(500, 1500)), ct);
									app.Machine.RegistrationStatus = RegistrationStatus.ServerMaintenance;
									break;

								// Every other response code hands r.Value to the private overload,
								// which loads it onto Machine and MainSpace.
								default:
									await app.LoadAsync(r.Value, ct);
									break;
							}
						}
						else
							app.Machine.RegistrationStatus = RegistrationStatus.NtServiceOffline;
					}
				}
				else
				{
					log.Debug("{0}. NT service does not exist. Set stopped service status.", nameof(LoadAsync));
					app.Machine.RegistrationStatus = RegistrationStatus.NtServiceOffline;
				}
				// Runs after every branch that does not throw, so Title and Description are
				// rebuilt from the final status.
				app.LoadProperties();
			}
			catch (Exception ex)
			{
				// Errors from any step, including cancellation, are logged as a warning and not
				// rethrown. The error overload records the exception and still refreshes the text.
				log.Warn(ex, nameof(LoadAsync));
				app.LoadProperties(ex);
			}
			log.Debug("{0}. Return.", nameof(LoadAsync));
		}

		/// <summary>
		/// Copies the agent onto Machine and then loads MainSpace. When MainSpace is null, a
		/// completed task is awaited instead.
		/// </summary>
		static async Task LoadAsync(this AppModel app, AgentInfo agent, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. Begin. Agent: \"{1}\".", nameof(LoadAsync), agent);

			app.Machine.Load(agent);
			await (app.MainSpace?.LoadAsync(agent, ct) ?? Task.CompletedTask);

			log.Debug("{0}. Return.", nameof(LoadAsync));
		}

		/// <summary>
		/// Maps the current status to Title and Description from the product provider's messages.
		/// Loading changes only Description and keeps the previous Title. A null Version passes
		/// null to the message builders. Any status not listed throws ArgumentOutOfRangeException.
		/// </summary>
		static void LoadProperties(this AppModel app)
		{
			var productProvider = ProductInfo.ProductProvider;

			switch (app.Machine.RegistrationStatus.Value)
			{
				case RegistrationStatus.Unknown:
					app.Title = productProvider.ProductInfo.ProductName;
					app.Description = productProvider.ProductMessages.MainDescriptionNtServiceOffline;
					break;

				case RegistrationStatus.Loading:
					app.Description = productProvider.ProductMessages.MainDescriptionLoading;
					break;

				case RegistrationStatus.Unregistered:
					app.Title = productProvider.ProductMessages.MainTextNotConnected(app.Version?.ToString());
					app.Description = productProvider.ProductMessages.MainDescriptionWelcome;
					break;

				case RegistrationStatus.Registering:
					app.Title = productProvider.ProductMessages.MainTextNotConnected(app.Version?.ToString());
					app.Description = productProvider.ProductMessages.MainDescriptionProgress;
					break;

				case RegistrationStatus.Error:
					app.Title = productProvider.ProductMessages.MainTextNotConnected(app.Version?.ToString());
					app.Description = productProvider.ProductMessages.MainDescriptionUpdateError;
					break;

				case RegistrationStatus.Registered:
					app.Title = productProvider.ProductMessages.MainTextConnected(app.Version?.ToString());
					app.Description = productProvider.ProductMessages.MainDescriptionRegistered;
					break;

				case RegistrationStatus.Unregistering:
					app.Title = productProvider.ProductMessages.MainTextConnected(app.Version?.ToString());
					app.Description = productProvider.ProductMessages.MainDescriptionRemoving;
					break;

				case RegistrationStatus.NtServiceOffline:
					app.Title = productProvider.ProductMessages.MainTextOffline;
					app.Description = productProvider.ProductMessages.MainDescriptionNtServiceOffline;
					break;

				// Both password states use the product name for the title and the description.
				case RegistrationStatus.PasswordNeeded:
				case RegistrationStatus.InvalidPassword:
					app.Title = productProvider.ProductInfo.ProductName;
					app.Description = productProvider.ProductInfo.ProductName;
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(RegistrationStatus), app.Machine.RegistrationStatus.Value, $"The registration status is not supported. Method: \"{nameof(AppController)}.{nameof(Convert)}\".");
			}
		}

		/// <summary>
		/// Machine.Load(error) runs before LoadProperties, so whatever it changes on Machine is
		/// reflected in the text. When MainSpace is an AppErrorModel, ErrorText also receives
		/// error.GetFullMessage(128, " &gt; ").
		/// </summary>
		static void LoadProperties(this AppModel app, Exception error)
		{
			if (error == null)
				throw new ArgumentNullException(nameof(error));

			app.Machine.Load(error);
			app.LoadProperties();
			if (app.MainSpace is AppErrorModel mainSpaceWithError)
				mainSpaceWithError.ErrorText = error.GetFullMessage(128, " > ");
		}

		/// <summary>
		/// Wraps the configuration service's product version in a VersionModel.
		/// </summary>
		static async Task<VersionModel> GetVersionAsync(CancellationToken ct = default(CancellationToken))
		{
			var version = await LocalChannels.CreateConfigurationServiceFactory()
				.UsingAsync<IConfigService, ProductVersion>(f => f.GetProductVersion(), ct);

			return new VersionModel(version);
		}

		/// <summary>
		/// Reads all settings in one service call and passes the same info to each of the four
		/// sub-model loaders. Unlike LoadAsync on AppModel, failures here are logged as errors and
		/// rethrown to the caller.
		/// </summary>
		internal static async Task LoadAsync(this AppSettingsModel appSettings, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. Begin. AppSettings: \"{1}\".", nameof(LoadAsync), appSettings);

			try
			{
				var info = await LocalChannels.CreateConfigurationServiceFactory()
					.UsingAsync<IConfigService, AppSettingsInfo>(f => f.LoadAppSettings(), ct);

				appSettings.AppGeneralSettings.Load(info);
				appSettings.AppSecuritySettings.Load(info);
				appSettings.AppProtectionSettings.Load(info);
				appSettings.AppAdvancedLogSettings.Load(info);
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(LoadAsync));
				throw;
			}

			log.Debug("{0}. Return.", nameof(LoadAsync));
		}

		static void Load(this AppGeneralSettingsModel appGeneralSettings, AppSettingsInfo info)
		{
			appGeneralSettings.TestDbmsConnectionBeforeSave = info.AppGeneralSettings.TestDbmsConnectionBeforeSave;
		}

		static void Load(this AppSecuritySettingsModel appSecuritySettings, AppSettingsInfo info)
		{
			var security = info.AppSecuritySettings;
			appSecuritySettings.AllowRunningSystemScripts = security.AllowRunningSystemScripts;
			appSecuritySettings.AllowRunningDBMSScripts = security.AllowRunningDBMSScripts;
		}

		static void Load(this AppProtectionSettingsModel appProtectionSettings, AppSettingsInfo info)
		{
			var protection = info.AppProtectionSettings;
			appProtectionSettings.IsEnabled = protection.IsEnabled;
			// The stored password is kept on the model as a SecureString.
			appProtectionSettings.Password = protection.Password.ToSecureString();
		}

		static void Load(this AppAdvancedLogSettingsModel appAdvancedLogSettings, AppSettingsInfo info)
		{
			var log = info.AppLogSettings;
			appAdvancedLogSettings.IsEnabled = log.IsAdvancedLogEnabled;
			appAdvancedLogSettings.LogLevel = log.LogLevel;
			appAdvancedLogSettings.FolderPath = log.PathToLogFolder;
		}

		/// <summary>
		/// IsEditing is true while the model is converted and sent, and the finally block resets it
		/// after success, failure or cancellation. Errors are logged and rethrown.
		/// </summary>
		public static async Task SaveAsync(this AppSettingsModel appSettings, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. Begin. AppSettings: \"{1}\".", nameof(SaveAsync), appSettings);

			try
			{
				appSettings.IsEditing = true;
				var info = appSettings.ToServiceData();
				await LocalChannels.CreateConfigurationServiceFactory()
					.UsingAsync<IConfigService>(f => f.SaveAppSettings(info), ct);
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(SaveAsync));
				throw;
			}
			finally
			{
				appSettings.IsEditing = false;
			}
			log.Debug("{0}. Return.", nameof(SaveAsync));
		}

		/// <summary>
		/// Requests update info with the "manually" argument. A failure is only logged as a
		/// warning, so UpdateToken, WarningUpdateMessage and IsUpdateAvailable keep their previous
		/// values.
		/// </summary>
		public static async Task CheckForUpdateAsync(this AppModel app, CancellationToken ct = default(CancellationToken))
		{
			var log = Log;
			log.Debug("{0}. App: \"{1}\".", nameof(CheckForUpdateAsync), app);

			try
			{
				var info = await LocalChannels.CreateAccountContentServiceFactory()
					.UsingAsync<IAccountContent, UpdateDataInfo>(x => x.GetUpdateInfo("manually"), ct);

				app.UpdateToken = info.UpdateToken;
				app.WarningUpdateMessage = info.WarningMessage;
				app.IsUpdateAvailable = info.UpdateIsAvailable;
			}
			catch (Exception ex)
			{
				log.Warn(ex, nameof(CheckForUpdateAsync));
			}
			log.Debug("{0}. Return.", nameof(CheckForUpdateAsync));
		}

		/// <summary>
		/// The logger is fetched from LogManager on each access rather than held in a field.
		/// </summary>
		static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
