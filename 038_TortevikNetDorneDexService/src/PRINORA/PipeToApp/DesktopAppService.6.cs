using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Net.Tortevik.Client.Common;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Local.Data.Provider.Serialized;
using Net.Tortevik.DorneDex.Provider.Context;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.Properties;
using Tortevik.Net.DorneDex.Service.PRINORA.Ads;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.License;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using Tortevik.Net.DorneDex.Service.State.States;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.Update;
using Net.Tortevik.DorneDex.Web.Client.Model.AccountContent;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using NLog;
using DorneDex.Destination.Provider.Data;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Ads;
using PRINORA.Channel.Contract.DataContract.AppOptions;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.DataContract.Notification;
using PRINORA.Channel.Contract.OperationContract;
using AgentInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    /// <summary>
    /// Represents a service which is used by a desktop application.
    /// </summary>
    public partial class DesktopAppService : IDesktopAppService
	{
        #region Methods (Interface: IDesktopAppService)

        /// <inheritdoc />
        public ResponseInfo<Dictionary<long, double>> LoadRestoreState()
        {
            Log.Debug("{0}. Begin.", nameof(LoadRestoreState));

            ResponseInfo<Dictionary<long, double>> responseInfo;
	        try
	        {
		        responseInfo = new ResponseInfo<Dictionary<long, double>>(DesktopCallbak.StateRestore);
	        }
	        catch (Exception ex)
	        {
		        Log.Error(ex, nameof(LoadRestoreState));
		        responseInfo = new ResponseInfo<Dictionary<long, double>>(ex);
	        }

			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadRestoreState), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<Dictionary<long, double>> LoadDownloadState()
		{
			Log.Debug("{0}. Begin.", nameof(LoadDownloadState));

			ResponseInfo<Dictionary<long, double>> responseInfo;
			try
			{
				responseInfo = new ResponseInfo<Dictionary<long, double>>(DesktopCallbak.StateDownload);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(LoadDownloadState));
				responseInfo = new ResponseInfo<Dictionary<long, double>>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDownloadState), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<int> SaveFullJob(JobMetaInfo jobMetaInfo, CredentialsShortInfo credentialsInfo,
			BackupJobInfo jobInfo, global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo scheduleInfo, BaseJobDestintionInfo[] destintionInfos,
			JobNotificationChannelInfo[] notificationChannelInfos, JobCommonSettingsInfo jobCommonSettingsInfo)
		{
			Log.Debug("{0}. Begin.", nameof(SaveFullJob));

			ResponseInfo<int> responseInfo;
			try
			{
				int jobId;
				using (ContextDatabaseHandler context = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					// The meta record is created first because every later save is keyed by this
					// job id.
					var celarJobId = new SyncToGlobalDB.JobId(context.Jobs.SaveJobMetaInfo(null, jobMetaInfo.Name, jobMetaInfo.JobType));
					jobId = celarJobId.LocalId;

					//Save credentials
					var credentialsId = context.ClientContent.LoadJobCredentialsInfo(new global::Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsRequest { Name = credentialsInfo.Name, ServerType = credentialsInfo.ServerType }) 
					                 ?.Id ?? context.ClientContent.SaveJobCredentials(credentialsInfo.ToServiceData());
					// The link is skipped when neither lookup nor save yields an id, leaving the
					// job without credentials rather than failing.
					if (credentialsId != null)
					{
						context.Jobs.SaveJobCredentials(celarJobId, credentialsId);
					}

					//Save job info
					string serializedJobMedatadata;
					string serializedSchedule;
					// The serialized job metadata depends on the credentials' server type, so the
					// same job info serializes differently for different server types.
					using (XDataSerializer serializer = new XDataSerializer(true))
					{
						serializedJobMedatadata = serializer.Serialize(jobInfo.ToServiceData(credentialsInfo.ServerType));
						serializedSchedule = serializer.Serialize(scheduleInfo.ToServiceData());
					}
					context.Jobs.SaveJobInfo(celarJobId, serializedJobMedatadata, jobMetaInfo.JobType);
					context.Jobs.SaveScheduleInfo(celarJobId, serializedSchedule, scheduleInfo.Enabled);

					//Save destination info
					var destintinationInfosResponse = GetAllDestinations();
					if (!destintinationInfosResponse.IsSuccess)
					{
						throw new InvalidOperationException(destintinationInfosResponse.Error.Message);
					}

					var allDestinations = destintinationInfosResponse.Value;

					// Destination types matched by exact runtime type, not by inheritance; a
					// subclass of one of these is treated as a non-OAuth destination.
					Type[] oauthDestinationInfo = {
						typeof(JobDestinationGoogleDriveInfo),                
						typeof(JobDestinationOneDrive4BusinessInfo),          
						typeof(JobDestinationOneDriveInfo),                   
						typeof(JobDestinationBoxInfo),
						typeof(JobDestinationYandexDiskInfoDto)};

					foreach (var destinationInfo in destintionInfos)
					{
						// Only OAuth destinations (Google Drive, OneDrive, OneDrive for Business,
						// Box, Yandex Disk) with the same configuration name and exact type are
						// reused, so their stored authorization is kept and only the job settings
						// are replaced; every other destination is saved as sent.
						var existingDestinationInfo = allDestinations.FirstOrDefault(info =>
						        oauthDestinationInfo.Any(type => type == info.GetType())
						        &&  info.ConfigurationName == destinationInfo.ConfigurationName
						        && info.GetType() == destinationInfo.GetType());

						if (existingDestinationInfo == null)
						{
							existingDestinationInfo = destinationInfo;
						}
						else
						{
							existingDestinationInfo.JobDestinationSettings = destinationInfo.JobDestinationSettings;
						}

						existingDestinationInfo.JobId = celarJobId.LocalId;

						// Any failed destination save aborts the whole job save through the catch
						// block below, after the job, credentials, schedule and earlier
						// destinations have already been written.
						var saveJobDestinationResponse = SaveDestinationSettings(existingDestinationInfo.ToPrinoraDestinationType(), existingDestinationInfo);
						if (!saveJobDestinationResponse.IsSuccess)
						{
							throw new InvalidOperationException(saveJobDestinationResponse.Error.Message);
						}
					}

					//Save notification channels

					if (notificationChannelInfos != null)
					{
						// Null entries in the channel array are skipped; a null array means no
						// channels are linked.
						foreach (var notificationChannelInfo in notificationChannelInfos.Where(x => x != null))
						{
							context.Jobs.SaveJobNotificationChannel(notificationChannelInfo.NotificationChannelShortInfo.Id, celarJobId,
								notificationChannelInfo.ToJobNotificationSettingsString());
						}
					}

					// The temp folder is a profile-wide setting, not per job, so saving any job
					// changes the working directory for all jobs; it is written only when it
					// differs.
					var profile = context.Profile.LoadAgentProfile();
					if (profile.WorkingDir != jobCommonSettingsInfo.TempFolder)
					{
						profile.WorkingDir = jobCommonSettingsInfo.TempFolder;
						context.Profile.SaveAgentProfile(profile, false);
					}
				}

				responseInfo = new ResponseInfo<int>(jobId);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(SaveFullJob));
				responseInfo = new ResponseInfo<int>(ex);

				// The rollback runs only when the failed response still carries a non-negative
				// value; the local job id assigned inside the try is not passed to it.
				if (responseInfo.Value >= 0)
				{
					DeleteJob(responseInfo.Value);
				}
			}

			// Clients are told about the new job only after a successful save and after the
			// database context is disposed.
			if (responseInfo.IsSuccess)
			{
				DesktopCallbak.NewJob(responseInfo.Value);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(SaveFullJob), responseInfo);
			return responseInfo;
		}	

		/// <inheritdoc />
		public ResponseInfo<bool> UpdateNow(bool killApps)
        {
            Log.Debug("{0}. Beign. KillApps: \"{1}\"", nameof(UpdateNow), killApps);
            
            ResponseInfo<bool> responseInfo;
            try
            {
                // The restart script is rewritten from resources on every call, so edits to the
                // file on disk do not survive an update request.
                var elevatedUpdateScriptPath = Path.Combine(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath(), "sqlbackupandftp.restart.bat");
                File.WriteAllText(elevatedUpdateScriptPath, Resources.RestartScript);
                
                if (killApps)
                {
                    // Desktop processes are closed on a background task so this call can return
                    // its response to the caller before the connection it uses is torn down;
                    // failures there are only logged.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            DesktopCallbak.Kill(true);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "{0}. Failed to kill desktop processes.", nameof(UpdateNow));
                        }
                    });
                }

                responseInfo = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(UpdateNow));
                responseInfo = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(UpdateNow), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<bool> KillAllApps(bool isUpdate)
        {
            Log.Debug("{0}. Begin. IsUpdate: \"{1}\".", nameof(KillAllApps), isUpdate);

			ResponseInfo<bool> responseInfo;
			// For an update, a batch file is left in the Events folder that waits three seconds
			// and then starts the main application again. Failure to write it is logged and does
			// not stop the close.
			if (isUpdate)
			{
				Log.Debug("{0}. Writting command file to restart the app...", nameof(KillAllApps));

				try
				{
					var commandFile = ProductInfo.ProductProvider.EnvironmentInfo.MainApplicationFileName;
					// Without a main application file name there is nothing to restart, so the
					// apps are still closed but will not come back.
					if (string.IsNullOrEmpty(commandFile))
					{
						Log.Warn("{0}. {1} is empty.", nameof(KillAllApps), nameof(EnvironmentInfo.MainApplicationFileName));
					}
					else
					{
						var commandsFolderPath = Path.Combine(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath(), "Events");
						if (!Directory.Exists(commandsFolderPath))
						{
							Directory.CreateDirectory(commandsFolderPath);
						}

						var commandsFilePath = Path.Combine(commandsFolderPath, "cli-install-after.bat");
						File.WriteAllText(commandsFilePath, $"sleep 3{Environment.NewLine}call \"{commandFile}\"");
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, nameof(KillAllApps));
				}
			}

			try
            {
                Log.Debug("{0}. Close all apps...", nameof(KillAllApps));

                // The result is whatever CloseAll reports; the restart command file has no effect
                // on it.
                responseInfo =
                    new ResponseInfo<bool>(NetPipeCleanupHandler.CloseAll(this));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(KillAllApps));
                responseInfo = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(KillAllApps), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<bool> TraceError(string message, string stackTrace)
        {
            Log.Debug("{0}. Begin. Message: \"{1}\"; StackTrace: \"{2}\".", nameof(TraceError), message, stackTrace);

            ResponseInfo<bool> responseInfo;
            try
            {
                SilentLogHandler.TraceAppError(ServiceContext, message, stackTrace);

                responseInfo = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TraceError));
                responseInfo = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(TraceError), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<AdsInfo> GetAds(bool force)
        {
            Log.Debug("{0}. Begin. Force: \"{1}\".", nameof(GetAds), force);

            ResponseInfo<AdsInfo> responseInfo;
            try
            {
                responseInfo = new ResponseInfo<AdsInfo>(AdsHandler.GetAds(ServiceContext, force));
            }
	        catch (Exception ex)
	        {
		        Log.Error(ex, nameof(GetAds));
		        responseInfo = new ResponseInfo<AdsInfo>(ex);
	        }

	        Log.Debug("{0}. Return: \"{1}\".", nameof(GetAds), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<VersionInfo> GetAppVersion()
        {
            Log.Debug("{0}. Begin.", nameof(GetAppVersion));

            ResponseInfo<VersionInfo> responseInfo;
            try
            {
	            var version = ServiceContext.Service.ConfigurationService.GetProductVersion();
	            responseInfo = new ResponseInfo<VersionInfo>(new VersionInfo(version.MajorVersion, version.MinorVersion, version.PatchVersion, version.RevisionVersion));
			}
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAppVersion));
                responseInfo = new ResponseInfo<VersionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAppVersion), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<ClientInfo> GetClient()
        {
            Log.Debug("{0}. Begin.", nameof(GetClient));

            ResponseInfo<ClientInfo> responseInfo;
            try
            {
	            var agentIdentificator = ServiceContext.Service.ConfigurationService.GetAgentIdentificator();
				responseInfo = new ResponseInfo<ClientInfo>(new ClientInfo{ClientName = agentIdentificator.AgentName});
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetClient));
                responseInfo = new ResponseInfo<ClientInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetClient), responseInfo);
            return responseInfo;
        }

		/// <inheritdoc />
		public ResponseInfo<string> GetUpdateString()
		{
			Log.Debug("{0}. Begin.", nameof(GetUpdateString));

			
			ResponseInfo<string> responseInfo;
			try
			{
				// When the license state does not say, only stable versions are requested.
				responseInfo = new ResponseInfo<string>(UpdateRequestHelper.GetPrinoraUpdateToken(ServiceContext.AgentIdentificator.AgentGuid, "manually", ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.OnlyStableVersion ?? true));
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(GetUpdateString));
				responseInfo = new ResponseInfo<string>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(GetUpdateString), responseInfo);
			return responseInfo;
		}

        public ResponseInfo<AppInfo> GetAppInfo()
        {
            Log.Debug("{0}. Begin.", nameof(GetAppInfo));

            ResponseInfo<AppInfo> responseInfo;
            try
            {
                var agentIdentificator = ServiceContext.AgentIdentificator;
                responseInfo = new ResponseInfo<AppInfo>(new AppInfo
                {
                    IsSystemName = agentIdentificator.IsSystemName ?? true,
                    ComputerName = agentIdentificator.AgentName
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAppInfo));
                responseInfo = new ResponseInfo<AppInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetAppInfo), responseInfo);
            return responseInfo;
        }

        public ResponseInfo<AppInfo> UpdateAppInfo(AppInfo appInfo)
        {
            Log.Debug("{0}. Begin. AppInfo: \"{1}\".", nameof(UpdateAppInfo), appInfo);

            ResponseInfo<AppInfo> responseInfo;
            try
            {
                var identificator = ServiceContext.AgentIdentificator;
                var key = identificator.AgentKey;

                var version = ConfigService.GetStaticProductVersion().ToServiceModel();
                // A blank or whitespace-only name falls back to the machine name, so the agent is
                // never registered with an empty name.
                var trimmedName = appInfo.ComputerName?.Trim();
                var registrationInfo = new AgentRegistrationInfo
                {
                    AgentKey = key,
                    AgentName = string.IsNullOrEmpty(trimmedName) ? Environment.MachineName : trimmedName,
                    AgentVersion = version,
                    ApplicationType = global::Net.Tortevik.DorneDex.Tools.ApplicationType.Desktop,
                    AccessToken = key == null ? null : Cryptography.Sign(key)
                };

				// Registration happens before the local identificator is saved, so if it throws,
				// the local name and flag stay unchanged.
				var agentInfo = ServiceContext.AccountContentService.RegisterAnonymousAgent(registrationInfo, true);

                identificator.IsSystemName = appInfo.IsSystemName;
                identificator.AgentName = registrationInfo.AgentName;
                identificator.Save();

				responseInfo = new ResponseInfo<AppInfo>(new AppInfo
                {
	                ComputerName = agentInfo.AgentName,
					IsSystemName = appInfo.IsSystemName
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(UpdateAppInfo));
                responseInfo = new ResponseInfo<AppInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(UpdateAppInfo), responseInfo);
            return responseInfo;
        }

        /// <inheritdoc />
        public ResponseInfo<LicenseInfo> ActivateLicenseKey(string activationKey)
        {
            // Only the key length is logged, never the key itself.
            Log.Debug("{0}. Begin. ActivationKey.Length: \"{1}\".", nameof(ActivateLicenseKey), activationKey?.Length);

            ResponseInfo<LicenseInfo> responseInfo;
            try
            {
	            // A rejected key comes back as an error response carrying the handler's message
	            // instead of a thrown exception.
	            responseInfo = LicenseHandler.ActivateKey(ServiceContext, activationKey, out var message)
	                ? new ResponseInfo<LicenseInfo>(ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.ToDesktopData(ServiceContext))
	                : new ResponseInfo<LicenseInfo>(new InvalidOperationException(message));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ActivateLicenseKey));
                responseInfo = new ResponseInfo<LicenseInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(ActivateLicenseKey), responseInfo);
            return responseInfo;
        }

		/// <inheritdoc />
		public ResponseInfo<LicenseInfo> GetLicense(bool syncByServer)
		{
			Log.Debug("{0}. Begin. SyncByServer: \"{1}\".", nameof(GetLicense), syncByServer);

			ResponseInfo<LicenseInfo> responseInfo;
			try
			{
				// A server sync runs before the state is read, so the result reflects it;
				// otherwise the cached state is returned at once and refreshed in the background.
				if (syncByServer)
				{
					LicenseHandler.UpdateLicense(ServiceContext, true);
				}

				var state = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
				// With no license state the client gets type None and an empty short key rather
				// than null.
				responseInfo = new ResponseInfo<LicenseInfo>(state?.ToDesktopData(ServiceContext) 
				                                             ?? new LicenseInfo { LicenseType = LicenseType.None, LicenseShortKey = string.Empty });

				if (!syncByServer)
				{
					// Background refresh failures are only logged; the caller already has the
					// cached answer and is not told.
					Task.Factory.StartNew(() => LicenseHandler.UpdateLicense(ServiceContext, false))
						.ContinueWith(task => {
							if (task?.Exception != null) {
								Log.Error(task.Exception, "{0}. Failed to update the license info.", nameof(GetLicense));
							}
						}, TaskContinuationOptions.OnlyOnFaulted);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(GetLicense));
				responseInfo = new ResponseInfo<LicenseInfo>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(GetLicense), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<LicenseInfo> RemoveLicense()
		{
			Log.Debug("{0}. Begin.", nameof(RemoveLicense));

			ResponseInfo<LicenseInfo> responseInfo;
			try
			{
				LicenseHandler.RemoveLicense(ServiceContext);

				// The state read after removal is normally the post-removal one; if it is null the
				// client gets type None and an empty short key.
				var state = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
				responseInfo = state != null
					? new ResponseInfo<LicenseInfo>(state.ToDesktopData(ServiceContext))
					: new ResponseInfo<LicenseInfo>(new LicenseInfo { LicenseType = LicenseType.None, LicenseShortKey = string.Empty });
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(RemoveLicense));
				responseInfo = new ResponseInfo<LicenseInfo>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(RemoveLicense), responseInfo);
			return responseInfo;
		}

		/// <inheritdoc />
		public ResponseInfo<bool> DeleteBackup(long backupId)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(DeleteBackup), backupId);

			ResponseInfo<bool> responseInfo;
			try
			{
				using (RoutinesDatabaseHandler context = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					// Only the backup record is cleaned through the routines database handler.
					context.CleanBackupRecord(backupId);
				}

				responseInfo = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(DeleteBackup));
				responseInfo = new ResponseInfo<bool>(ex);
			}

			Log.Debug("{0}. Return: \"{1}\".", nameof(DeleteBackup), responseInfo);
			return responseInfo;
		}

		#endregion
	}
}
