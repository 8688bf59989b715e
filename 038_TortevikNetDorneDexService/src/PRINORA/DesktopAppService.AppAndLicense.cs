/*
 * Serves the desktop client's requests for destination checks and authorization, progress state,
 * full job creation, updates and app shutdown, error reporting, ads, version and agent identity,
 * and licensing. Each method runs its work inside a try/catch and wraps either the value or the
 * caught exception in a ResponseInfo, so failures reach the caller as data instead of being
 * thrown. Most methods log their arguments on entry and the response on exit. Shared state comes
 * from ServiceContext (database, configuration, agent identity, license state) and DesktopCallbak
 * (progress dictionaries, new-job notice, app killing).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINORA.Channel.Contract.DataContract.Ads;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.State.States;
using System.Threading.Tasks;
using NLog;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.OperationContract;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Tortevik.Net.DorneDex.Service.Properties;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.Update;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.PRINORA.Ads;
using Tortevik.Net.DorneDex.Service.PRINORA.License;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using PRINORA.Channel.Contract.DataContract.AppOptions;
using System.IO;

namespace Tortevik.Net.DorneDex.Service.PRINORA {
    public partial class DesktopAppService : IDesktopAppService {
        /// <summary>
        /// A new handler is built for each call by BaseDestinationHandler.CreateInstanse from the
        /// destination type, and its own ResponseInfo is returned unchanged; an exception from
        /// either building the handler or running the test becomes a failed response instead.
        /// </summary>
        public ResponseInfo<TestResultInfo> TestDestination(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo) {
            Log.Debug("{0}. DestinationType: \"{1}\"; JobDestintionInfo: \"{2}\"", nameof(TestDestination), destinationType, jobDestintionInfo);
            ResponseInfo<TestResultInfo> result;

            try {
                result = BaseDestinationHandler
                        .CreateInstanse(destinationType, ServiceContext)
                        .TestDestination(jobDestintionInfo);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(TestDestination));
                result = new ResponseInfo<TestResultInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(TestDestination), result);
            return result;
        }

        /// <summary>
        /// Follows the same pattern as TestDestination: a per-call handler for the destination type
        /// produces the response from endPoint, and any thrown exception is turned into a failed
        /// ResponseInfo.
        /// </summary>
        public ResponseInfo<string> GetAuthUrl(DestinationType destinationType, string endPoint) {
            Log.Debug("{0}. DestintationType: \"{1}\"; EndPoint: \"{2}\"", nameof(GetAuthUrl), destinationType, endPoint);
            ResponseInfo<string> result;

            try {
                result = BaseDestinationHandler
                        .CreateInstanse(destinationType, ServiceContext)
                        .GetAuthUrl(endPoint);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(GetAuthUrl));
                result = new ResponseInfo<string>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAuthUrl), result);
            return result;
        }

        /// <summary>
        /// Passes code and endPoint to the per-type handler's ConfirmAuth and returns its TokenInfo
        /// response as is; exceptions from building or calling the handler become a failed
        /// response.
        /// </summary>
        public ResponseInfo<TokenInfo> ConfirmAuthorization(DestinationType destinationType, string code, string endPoint) {
            Log.Debug("{0}. DestinationType: \"{1}\" Code: \"{2}\"; EndPoint: \"{3}\"", nameof(ConfirmAuthorization), destinationType, code, endPoint);
            ResponseInfo<TokenInfo> result;

            try {
                result = BaseDestinationHandler
                        .CreateInstanse(destinationType, ServiceContext)
                        .ConfirmAuth(code, endPoint);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(ConfirmAuthorization));
                result = new ResponseInfo<TokenInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(ConfirmAuthorization), result);
            return result;
        }

        /// <summary>
        /// Returns whatever DesktopCallbak.StateRestore holds at the moment of the call, a
        /// dictionary keyed by long with double values; no lookup or conversion is done here.
        /// </summary>
        public ResponseInfo<Dictionary<long, double>> LoadRestoreState() {
            Log.Debug(nameof(LoadRestoreState));
            ResponseInfo<Dictionary<long, double>> result;

            try {
                result = new ResponseInfo<Dictionary<long, double>>(DesktopCallbak.StateRestore);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(LoadRestoreState));
                result = new ResponseInfo<Dictionary<long, double>>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadRestoreState), result);
            return result;
        }

        /// <summary>
        /// Same as LoadRestoreState but reads DesktopCallbak.StateDownload.
        /// </summary>
        public ResponseInfo<Dictionary<long, double>> LoadDownloadState() {
            Log.Debug(nameof(LoadDownloadState));
            ResponseInfo<Dictionary<long, double>> result;

            try {
                result = new ResponseInfo<Dictionary<long, double>>(DesktopCallbak.StateDownload);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(LoadDownloadState));
                result = new ResponseInfo<Dictionary<long, double>>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadDownloadState), result);
            return result;
        }

        /// <summary>
        /// Creates a job in several dependent steps inside one database handler: meta info,
        /// credentials link, serialized job and schedule, every destination, then the agent working
        /// folder. A failure in any step throws, so the catch below removes the partly created job;
        /// on success the new local id is returned and the desktop is notified.
        /// </summary>
        public ResponseInfo<int> SaveFullJob(JobMetaInfo jobMetaInfo, CredentialsShortInfo credentialsInfo, global::PRINORA.Channel.Contract.DataContract.JobInfo.JobInfo jobInfo, global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo scheduleInfo, BaseJobDestintionInfo[] destintionInfos, JobCommonSettingsInfo jobCommonSettingsInfo) {
            Log.Debug(nameof(SaveFullJob));
            ResponseInfo<int> result;
            // -1 marks that no job row exists yet; the catch deletes a job only when id has been
            // set to 0 or more, so an exception before the meta info is saved deletes nothing.
            int id = -1;

            try {
                using (var contextDatabaseHandler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                    var jobId = new JobId(contextDatabaseHandler.Jobs.SaveJobMetaInfo(null, jobMetaInfo.Name, jobMetaInfo.JobType));
                    id = jobId.LocalId;

                    var jobCredentialsRequest = new JobCredentialsRequest {
                        Name = credentialsInfo.Name,
                        ServerType = credentialsInfo.ServerType
                    };

                    // Credentials are looked up by Name and ServerType; a match is reused by id,
                    // and only when none is found are the given credentials stored as a new
                    // record.
                    var existCredentialsId = contextDatabaseHandler.ClientContent.LoadJobCredentialsInfo(jobCredentialsRequest)?.Id;

                    var credentialsId = existCredentialsId ?? contextDatabaseHandler.ClientContent.SaveJobCredentials((credentialsInfo).ToServiceData());


                    // If neither lookup nor save produced an id, the job is saved without a
                    // credentials link rather than failing.
                    if (credentialsId != null) {
                        contextDatabaseHandler.Jobs.SaveJobCredentials(jobId, credentialsId);
                    }

                    string jobInfoJson, scheduleJson;
                    ResponseInfo<BaseJobDestintionInfo[]> destinations;
                    BaseJobDestintionInfo[] destinationSettings;

                    // Both job and schedule are serialized by the same serializer, which is
                    // disposed before the texts are stored; the job conversion also takes the
                    // credentials' ServerType.
                    using (var serializer = new XDataSerializer()) {
                        jobInfoJson = serializer.Serialize(jobInfo.ToServiceData(credentialsInfo.ServerType));
                        scheduleJson = serializer.Serialize(scheduleInfo.ToServiceData());
                    }

                    contextDatabaseHandler.Jobs.SaveJobInfo(jobId, jobInfoJson);
                    // The schedule's Enabled flag is stored alongside its serialized text, not
                    // only inside it.
                    contextDatabaseHandler.Jobs.SaveScheduleInfo(jobId, scheduleJson, scheduleInfo.Enabled);

                    // A failed load of the stored destinations is turned into an exception so that
                    // the catch rolls back the job.
                    destinations = GetAllDestinations();
                    if (!destinations.IsSuccess) throw new InvalidOperationException(destinations.Error.Message);
                    destinationSettings = destinations.Value;

                    // For destinations of these five info types, a stored settings object is
                    // reused when one exists instead of saving the incoming object.
                    var oauthDestinationInfo = new[] {
                        typeof(global::PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive.JobDestinationGoogleDriveInfo),
                        typeof(global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business.JobDestinationOneDrive4BusinessInfo),
                        typeof(global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive.JobDestinationOneDriveInfo),
                        typeof(global::PRINORA.Channel.Contract.DataContract.Destination.Box.JobDestinationBoxInfo),
                        typeof(global::PRINORA.Channel.Contract.DataContract.Destination.YandexDisk.JobDestinationYandexDiskInfoDto)
                    };

                    // Example: an incoming info of one of the listed types whose ConfigurationName
                    // matches a stored one of the same type causes the stored object to be saved
                    // with only its JobDestinationSettings replaced by the incoming ones; for any
                    // other type, or with no match, the incoming object is saved unchanged. A null
                    // destintionInfos makes the foreach throw, which also rolls back the job.
                    foreach (var baseJobDestintionInfo in destintionInfos) {
                        var baseDestination = destinationSettings.FirstOrDefault(info =>
                            oauthDestinationInfo.Any(type => type == info.GetType()) &&
                            info.ConfigurationName == baseJobDestintionInfo.ConfigurationName &&
                            info.GetType() == baseJobDestintionInfo.GetType()
                        );

                        if (baseDestination != null) {
                            baseDestination.JobDestinationSettings = baseJobDestintionInfo.JobDestinationSettings;
                        }
                        else {
                            baseDestination = baseJobDestintionInfo;
                        }

                        // The chosen object, stored or incoming, is bound to the new job before
                        // saving; this changes that object itself.
                        baseDestination.JobId = jobId.LocalId;

                        // The destination type for saving is derived from the info object via
                        // ToPrinoraDestinationType, and a failed save aborts the whole job through
                        // the throw below.
                        var response = SaveDestinationSettings(baseDestination.ToPrinoraDestinationType(), baseDestination);

                        if (!response.IsSuccess) throw new InvalidOperationException(response.Error.Message);
                    }

                    // The agent profile is written only when the job's temp folder differs from
                    // the current working folder.
                    var agentProfile = contextDatabaseHandler.Profile.LoadAgentProfile();
                    if (agentProfile.WorkingDir != jobCommonSettingsInfo.TempFolder) {
                        agentProfile.WorkingDir = jobCommonSettingsInfo.TempFolder;
                        contextDatabaseHandler.Profile.SaveAgentProfile(agentProfile, false);
                    }
                }

                result = new ResponseInfo<int>(id);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(SaveFullJob));
                result = new ResponseInfo<int>(ex);
                // By the time the catch runs, the using block has already disposed the database
                // handler, so DeleteJob works on its own.
                if (id >= 0) DeleteJob(id);
            }

            // The desktop is told about the new job only after success and outside the try, so a
            // failing notice is not turned into a failed response.
            if (result.IsSuccess) DesktopCallbak.NewJob(result.Value);

            Log.Debug("{0}. Return: \"{1}\"", nameof(SaveFullJob), result);
            return result;
        }

        /// <summary>
        /// Writes the restart script from the resources into the settings folder, replacing any
        /// earlier file, and, when killApps is set, kills the apps on a background task. It returns
        /// true at once, without waiting for the kill.
        /// </summary>
        public ResponseInfo<bool> UpdateNow(bool killApps) {
            // Log is captured in a local so the continuation below logs through the same logger.
            var log = Log;
            log.Debug("{0}. KillApps: \"{1}\"", nameof(UpdateNow), killApps);

            ResponseInfo<bool> result;

            try {
                File.WriteAllText(Path.Combine(ProductProvider.EnvironmentInfo.GetSettingsPath(), "sqlbackupandftp.restart.bat"), Resources.RestartScript);

                if (killApps) {
                    Task
                        .Factory
                        .StartNew(() => DesktopCallbak.Kill(true))
                        .ContinueWith(x => {
                            // The continuation runs only when the kill task faulted; it logs the
                            // error but cannot change the result, which was already returned.
                            if (x.Exception != null)
                                log.Error(x.Exception, $@"{nameof(UpdateNow)}. Failed to kill processes");
                        }, TaskContinuationOptions.OnlyOnFaulted);
                }

                result = new ResponseInfo<bool>(true);
            }
            catch (Exception ex) {
                log.Error(ex, nameof(UpdateNow));
                result = new ResponseInfo<bool>(ex);
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(UpdateNow), result);
            return result;
        }

        /// <summary>
        /// When isUpdate is set, first writes a batch file that starts the main application again,
        /// then closes all apps through NetPipeCleanupHandler. Unlike most methods here, it logs no
        /// return value.
        /// </summary>
        public ResponseInfo<bool> KillAllApps(bool isUpdate) {
            Log.Debug("{0}. IsUpdate: \"{1}\"", nameof(KillAllApps), isUpdate);
            ResponseInfo<bool> result;

            if (isUpdate) {
                Log.Debug("{0}. Writting command file to restart the app...", nameof(KillAllApps));

                try {
                    var appPath = ProductProvider.EnvironmentInfo.MainApplicationFileName;

                    if (!string.IsNullOrEmpty(appPath)) {
                        var eventsPath = Path.Combine(ProductProvider.EnvironmentInfo.GetSettingsPath(), "Events");

                        // File.WriteAllText does not create folders, so the Events folder is made
                        // first when missing.
                        if (!Directory.Exists(eventsPath)) Directory.CreateDirectory(eventsPath);

                        // Example: for an appPath of C:\App\app.exe the file holds two lines,
                        // sleep 3 and call "C:\App\app.exe", with quotes so paths with spaces
                        // still work.
                        File.WriteAllText(Path.Combine(eventsPath, "cli-install-after.bat"), $@"sleep 3{Environment.NewLine}call ""{appPath}""");
                    }
                    else {
                        // With no main application path, no batch file is written but the apps are
                        // still closed below.
                        Log.Warn("{0}. {1} is empty", nameof(KillAllApps), nameof(ProductProvider.EnvironmentInfo.MainApplicationFileName));
                    }
                }
                catch (Exception ex) {
                    // A failure while writing the batch file is only logged, so closing the apps
                    // still goes ahead.
                    Log.Error(ex, nameof(KillAllApps));
                }
            }

            try {
                Log.Debug("{0}. Close all apps...", nameof(KillAllApps));
                result = new ResponseInfo<bool>(NetPipeCleanupHandler.CloseAll(this));
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(KillAllApps));
                result = new ResponseInfo<bool>(ex);
            }

            return result;
        }

        /// <summary>
        /// Hands the desktop's error message and stack trace to SilentLogHandler.TraceAppError and
        /// answers true when that call does not throw.
        /// </summary>
        public ResponseInfo<bool> TraceError(string message, string stackTrace) {
            Log.Debug("{0}. Message: \"{1}\"; StackTrace: \"{2}\"", nameof(TraceError), message, stackTrace);
            ResponseInfo<bool> result;

            try {
                SilentLogHandler.TraceAppError(ServiceContext, message, stackTrace);
                result = new ResponseInfo<bool>(true);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(TraceError));
                result = new ResponseInfo<bool>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(TraceError), result);
            return result;
        }

        /// <summary>
        /// Passes force through to AdsHandler.GetAds and wraps its AdsInfo.
        /// </summary>
        public ResponseInfo<AdsInfo> GetAds(bool force) {
            Log.Debug("{0}. Force: \"{1}\"", nameof(GetAds), force);
            ResponseInfo<AdsInfo> result;

            try {
                result = new ResponseInfo<AdsInfo>(AdsHandler.GetAds(ServiceContext, force));
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(GetAds));
                result = new ResponseInfo<AdsInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAds), result);
            return result;
        }

        /// <summary>
        /// Copies only the major, minor and patch parts of the configured product version into the
        /// desktop's VersionInfo.
        /// </summary>
        public ResponseInfo<VersionInfo> GetAppVersion() {
            Log.Debug(nameof(GetAppVersion));
            ResponseInfo<VersionInfo> result;

            try {
                var version = ServiceContext.Service.ConfigurationService.GetProductVersion();

                result = new ResponseInfo<VersionInfo>(new VersionInfo {
                    MajorVersion = version.MajorVersion, MinorVersion = version.MinorVersion, PatchVersion = version.PatchVersion
                });
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(GetAppVersion));
                result = new ResponseInfo<VersionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAppVersion), result);
            return result;
        }

        /// <summary>
        /// Returns the agent name from the configuration service's agent identifier as the client
        /// name.
        /// </summary>
        public ResponseInfo<ClientInfo> GetClient() {
            Log.Debug(nameof(GetClient));
            ResponseInfo<ClientInfo> result;

            try {
                var identificator = ServiceContext.Service.ConfigurationService.GetAgentIdentificator();

                result = new ResponseInfo<ClientInfo>(new ClientInfo { ClientName = identificator.AgentName });
            }
            catch (Exception ex) {
                Log.Error(nameof(GetClient));
                result = new ResponseInfo<ClientInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetClient), result);
            return result;
        }

        /// <summary>
        /// The stable-only flag comes from the current license state; when there is no state
        /// object, or its flag is null, true is passed.
        /// </summary>
        public ResponseInfo<string> GetUpdateString() {
            Log.Debug(nameof(GetUpdateString));
            ResponseInfo<string> result;

            try {
                result = new ResponseInfo<string>(UpdateRequestHelper.GetUpdateString(ServiceContext.AgentIdentificator.AgentGuid, ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.OnlyStableVersion ?? true));
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(GetUpdateString));
                result = new ResponseInfo<string>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetUpdateString), result);
            return result;
        }

        /// <summary>
        /// Reports the agent name and whether it is a system name, with a null IsSystemName
        /// reported as true.
        /// </summary>
        public ResponseInfo<AppInfo> GetAppInfo() {
            Log.Debug(nameof(GetAppInfo));
            ResponseInfo<AppInfo> result;

            try {
                var identificator = ServiceContext.AgentIdentificator;
                var data = new AppInfo {
                    IsSystemName = identificator.IsSystemName ?? true,
                    ComputerName = identificator.AgentName
                };

                result = new ResponseInfo<AppInfo>(data);
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(GetAppInfo));
                result = new ResponseInfo<AppInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAppInfo), result);

            return result;
        }

        /// <summary>
        /// Registers the agent under the new name with the account content service, and only after
        /// that call succeeds stores the name and IsSystemName in the local identifier. If
        /// registration throws, nothing local is changed.
        /// </summary>
        public ResponseInfo<AppInfo> UpdateAppInfo(AppInfo appInfo) {
            Log.Debug("{0}. AppInfo: \"{1}\"", nameof(UpdateAppInfo), appInfo);
            ResponseInfo<AppInfo> result;

            try {
                var staticIdentificator = ServiceContext.AgentIdentificator;

                var key = staticIdentificator.AgentKey;
                var version = ConfigService.GetStaticProductVersion().ToServiceModel();

                // Example: a ComputerName of "  " trims to an empty string, so
                // Environment.MachineName is registered; a null name takes the same path.
                var computerName = appInfo.ComputerName?.Trim();

                var agentRegistrationInfo = new AgentRegistrationInfo {
                    AgentKey = key,
                    AgentName = string.IsNullOrEmpty(computerName) ? Environment.MachineName : computerName,
                    AgentVersion = version,
                    ApplicationType = ApplicationType.Service,
                    AccessToken = key != null ? Cryptography.Sign(key) : null
                };

                var agentInfo = ServiceContext.AccountContentService.RegisterAnonymousAgent(agentRegistrationInfo, true);

                staticIdentificator.IsSystemName = appInfo.IsSystemName;
                staticIdentificator.AgentName = agentRegistrationInfo.AgentName;
                staticIdentificator.Save();

                // The returned name is the one from the registration reply, not the name that was
                // sent, so it can differ from the request.
                result = new ResponseInfo<AppInfo>(new AppInfo {
                    ComputerName = agentInfo.AgentName,
                    IsSystemName = appInfo.IsSystemName
                });
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(UpdateAppInfo));
                result = new ResponseInfo<AppInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(UpdateAppInfo), result);
            return result;
        }

        public ResponseInfo<LicenseInfo> ActivateLicenseKey(string activationKey) {
            // Only the key's length is logged, not the key itself.
            Log.Debug("{0}. ActivationKey.Length: \"{1}\"", nameof(ActivateLicenseKey), activationKey?.Length);

            ResponseInfo<LicenseInfo> result;

            try {
                string error;
                // ActivateKey reports success as a bool and gives its reason through error; on
                // success the current license state is converted for the desktop, and on failure
                // that reason becomes an InvalidOperationException in the response.
                result = LicenseHandler.ActivateKey(ServiceContext, activationKey, out error)
                    ? new ResponseInfo<LicenseInfo>(ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.ToDesktopData(ServiceContext))
                    : new ResponseInfo<LicenseInfo>((Exception) new InvalidOperationException(error));
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(ActivateLicenseKey));
                result = new ResponseInfo<LicenseInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(ActivateLicenseKey), result);

            return result;
        }

        /// <summary>
        /// With syncByServer set, the license is refreshed before reading the state, so the reply
        /// reflects the refresh. Otherwise the stored state is returned at once and a refresh runs
        /// in the background, so the change appears only on a later call.
        /// </summary>
        public ResponseInfo<LicenseInfo> GetLicense(bool syncByServer) {
            Log.Debug("{0}. SyncByServer: \"{1}\"", nameof(GetLicense), syncByServer);
            ResponseInfo<LicenseInfo> result;

            try {
                if (syncByServer) LicenseHandler.UpdateLicense(ServiceContext, true);

                PrinoraLicenseState state = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;

                // When no license state exists yet, a Trial license with an empty short key is
                // reported.
                var licenseInfo = state == null
                    ? new LicenseInfo {
                        LicenseType = LicenseType.Trial,
                        LicenseShortKey = string.Empty
                    }
                    : state.ToDesktopData(ServiceContext);

                result = new ResponseInfo<LicenseInfo>(licenseInfo);

                if (!syncByServer) {
                    Task
                        .Factory
                        .StartNew(() => LicenseHandler.UpdateLicense(ServiceContext, false))
                        .ContinueWith(task => {
                                // Runs only when the background refresh faulted; the error is
                                // logged and the already returned response is unaffected.
                                if (task?.Exception != null)
                                    Log.Error(task.Exception, $@"{nameof(GetLicense)}. Failed to update the license info");
                            }, TaskContinuationOptions.OnlyOnFaulted
                        );
                }
            }
            catch (Exception ex) {
                Log.Error(ex, nameof(GetLicense));
                result = new ResponseInfo<LicenseInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetLicense), result);

            return result;
        }
    }
}
