using System.Collections.Generic;
using System.ServiceModel;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Ads;
using PRINORA.Channel.Contract.DataContract.AdvancedLog;
using PRINORA.Channel.Contract.DataContract.AppOptions;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.DownAlert;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.DataContract.JobLog;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.DataContract.Maintenance;
using PRINORA.Channel.Contract.DataContract.Notification;
using PRINORA.Channel.Contract.DataContract.Proxy;
using PRINORA.Channel.Contract.DataContract.Restore;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using PRINORA.Channel.Contract.DataContract.Update;
using BackupType = PRINORA.Channel.Contract.DataContract.BackupType;
using ScheduleInfo = PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace PRINORA.Channel.Contract.OperationContract
{
	/// <summary>
	/// What the service offers the desktop apps (and the command line) over the desktop channel
	/// (its address: the product's CommunicationInfo DesktopChannelLocation and EndPoint). A client
	/// subscribes first, with its callback (<see cref="ICallbackDesktopAppService"/>), and then
	/// edits jobs, credentials, destinations, notification channels, schedules and options, runs
	/// and cancels jobs, downloads and restores, and reads logs and states. Every answer but the
	/// subscription's carries its value or the error that stopped it (<see cref="ResponseInfo{T}"/>):
	/// no call faults the channel.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(ICallbackDesktopAppService))]
	public interface IDesktopAppService
	{
		// Session

		[OperationContract]
		ResponseInfo<bool> Ping();

		/// <summary>Registers the caller's callback; answers the id it is known by.</summary>
		[OperationContract]
		string Subscribe();

		/// <summary>
		/// Takes the id that Subscribe answered. It answers nothing, and unlike the other calls it
		/// has no ResponseInfo to carry an error.
		/// </summary>
		[OperationContract]
		void Unsubscribe(string id);

		/// <summary>
		/// The process id is a string here; GetDatabases and StartDownloadBackup take it as an int.
		/// </summary>
		[OperationContract]
		ResponseInfo<bool> CloseProcess(string processId);

		// Jobs

		[OperationContract]
		ResponseInfo<JobShortInfo[]> GetAllJobs(string password);

		/// <summary>
		/// The Save*JobInfo calls take a nullable job id and answer an int.
		/// </summary>
		[OperationContract]
		ResponseInfo<int> SaveJobMetaInfo(int? jobId, JobMetaInfo jobMetaInfo);

		[OperationContract]
		ResponseInfo<int> SaveBackupJobInfo(int? jobId, BackupJobInfo jobInfo);

		[OperationContract]
		ResponseInfo<int> SaveRestoreJobInfo(int? jobId, RestoreJobInfo info);

		[OperationContract]
		ResponseInfo<int> SaveMaintenanceJobInfo(int? jobId, MaintenanceJobInfo maintenanceJobInfo);

		/// <summary>
		/// Takes a whole job in one call: meta, credentials, backup, schedule, destinations,
		/// notification channels and common settings.
		/// </summary>
		[OperationContract]
		ResponseInfo<int> SaveFullJob(JobMetaInfo jobMetaInfo, CredentialsShortInfo credentialsInfo, BackupJobInfo jobInfo, ScheduleInfo scheduleInfo, BaseJobDestintionInfo[] destintionInfos, JobNotificationChannelInfo[] notificationChannelInfos, JobCommonSettingsInfo jobCommonSettingsInfo);

		[OperationContract]
		ResponseInfo<bool> DeleteJob(int jobId);

		[OperationContract]
		ResponseInfo<BaseJobSettingsInfo> LoadJobSettings(int jobId);

		[OperationContract]
		ResponseInfo<BackupJobInfo> LoadLastJobInfo();

		[OperationContract]
		ResponseInfo<bool> SaveScheduleInfo(int jobId, ScheduleInfo scheduleInfo);

		[OperationContract]
		ResponseInfo<bool> RescheduleJob(int jobId);

		[OperationContract]
		ResponseInfo<bool> SaveJobCommonInfo(JobCommonSettingsInfo jobCommonInfo);

		[OperationContract]
		ResponseInfo<JobCommonSettingsInfo> GetJobCommonInfo();

		[OperationContract]
		ResponseInfo<JobBackupSettings> GetDefaultBackupSettings();

		[OperationContract]
		ResponseInfo<BaseBackupOptionsInfo> GetDefaultBackupOptions(ServerType serverType);

		[OperationContract]
		ResponseInfo<string> CorrectBackupName(string dbName);

		[OperationContract]
		ResponseInfo<bool> RaiseLazyUpdateJob(int jobId, int credentialsId, ServerType serverType);

		[OperationContract]
		ResponseInfo<string> GetKeepedFilesFolder(int localJobId);

		[OperationContract]
		ResponseInfo<string> GetWebLogUri(int jobId);

		// Runs

		/// <summary>Starts a job now; a backup type left at its default lets the job's settings decide.</summary>
		[OperationContract]
		ResponseInfo<bool> RunJob(int jobId, BackupType backupType, string applicationKey);

		/// <summary>
		/// Takes the long id of a run (backupId), not the int id of a job.
		/// </summary>
		[OperationContract]
		ResponseInfo<bool> CancelJob(long backupId);

		/// <summary>
		/// Also keyed by the run's long backupId.
		/// </summary>
		[OperationContract]
		ResponseInfo<bool> DeleteBackup(long backupId);

		/// <summary>
		/// Pages through a job's runs with offset and limit. GetCountJobExecHistory gives the total
		/// for sizing pages: with 20 a page, the third page is offset 40, limit 20.
		/// </summary>
		[OperationContract]
		ResponseInfo<JobExecInfo[]> LoadJobExecHistory(long offset, int limit, int jobId);

		/// <summary>
		/// The job id is a long here, where the other job calls take an int.
		/// </summary>
		[OperationContract]
		ResponseInfo<int> GetCountJobExecHistory(long jobId);

		[OperationContract]
		ResponseInfo<JobLogDetailBase> LoadJobLogDetail(long backupId, MessageType messageType);

		/// <summary>
		/// Pages like LoadJobExecHistory. GetCountRecordsOfJobLogDetail gives the total for the
		/// same backupId and messageType.
		/// </summary>
		[OperationContract]
		ResponseInfo<JobLogRecord[]> LoadChunkJobLogDetail(long backupId, long offset, int limit, MessageType messageType);

		[OperationContract]
		ResponseInfo<int> GetCountRecordsOfJobLogDetail(long backupId, MessageType messageType);

		[OperationContract]
		ResponseInfo<JobLogDetailDelta> LoadDeltaJobLogDetail(long backupId, long backupLogId, MessageType messageType);

		[OperationContract]
		ResponseInfo<JobBackupObjectsInfo> LoadJobObjects(long backupId);

		// Downloads and restores

		[OperationContract]
		ResponseInfo<string> StartDownloadBackup(long backupObjectId, int processId);

		[OperationContract]
		ResponseInfo<bool> CancelDownload(long backupObjectId);

		[OperationContract]
		ResponseInfo<Dictionary<long, double>> LoadDownloadState();

		[OperationContract]
		ResponseInfo<string> StartDatabaseRestore(RestoreDatabaseInfo info);

		[OperationContract]
		ResponseInfo<string> StartFolderRestore(RestoreFolderInfo info);

		[OperationContract]
		ResponseInfo<bool> CancelRestore(long backupObjectId);

		[OperationContract]
		ResponseInfo<Dictionary<long, double>> LoadRestoreState();

		/// <summary>
		/// The default null applies only to callers compiled against this interface. The service
		/// contract carries no default, so other clients send the value themselves.
		/// </summary>
		[OperationContract]
		ResponseInfo<RestoreItemsSourceInfo> SearchOnDestination(int jobId, BackupType[] backupTypes = null);

		// Credentials

		[OperationContract]
		ResponseInfo<CredentialsShortInfo[]> GetAllJobShortCredentials();

		[OperationContract]
		ResponseInfo<CredentialsShortInfo[]> GetAllJobCredentials(ServerType[] serverTypes);

		[OperationContract]
		ResponseInfo<CredentialsShortInfo> GetJobCredentials(int jobId);

		[OperationContract]
		ResponseInfo<CredentialsShortInfo> SaveCredentials(CredentialsShortInfo credentialsInfo);

		/// <summary>
		/// Credentials ids are long here and in GetDatabases and SaveJobCredentials.
		/// </summary>
		[OperationContract]
		ResponseInfo<bool> DeleteCredentials(long id);

		[OperationContract]
		ResponseInfo<bool> SaveJobCredentials(int jobId, long credentialsId);

		[OperationContract]
		ResponseInfo<TestResult> TestJobCredentials(CredentialsTestArgsInfo credentialsTestArgs);

		[OperationContract]
		ResponseInfo<string> GetCommantLineExample(CredentialsShortInfo jobCredentialsInfo);

		[OperationContract]
		ResponseInfo<string[]> GetSqlSerevers();

		[OperationContract]
		ResponseInfo<DbInfo[]> GetDatabases(long credentialsId, string[] properties, int processId);

		[OperationContract]
		ResponseInfo<SystemCredentialsInfo> LoadSystemCredentials(int jobId);

		[OperationContract]
		ResponseInfo<int> SaveJobSystemCredentials(int jobId, SystemCredentialsInfo value);

		[OperationContract]
		ResponseInfo<TestResult> TestSystemCredentials(SystemCredentialsInfo systemCredentials);

		[OperationContract]
		ResponseInfo<ServiceCredentialsInfo> GetServiceCredentials();

		[OperationContract]
		ResponseInfo<string> Encrypt(string value);

		// Destinations

		[OperationContract]
		ResponseInfo<BaseJobDestintionInfo[]> GetAllDestinations();

		[OperationContract]
		ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int jobId, int destinationId, DestinationType destinationType);

		[OperationContract]
		ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int jobId, DestinationType destinationType, string tag);

		[OperationContract]
		ResponseInfo<JobLinkDestinationShortInfo> SaveDestinationSettings(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo);

		[OperationContract]
		ResponseInfo<bool> DeleteJobDestination(int jobId, int destinationId);

		[OperationContract]
		ResponseInfo<TestResultInfo> TestDestination(DestinationType destinationType, BaseJobDestintionInfo jobDestintionInfo, Dictionary<string, string> parameters);

		[OperationContract]
		ResponseInfo<string> GetAuthUrl(DestinationType destinationType, string endPoint);

		/// <summary>
		/// Takes the same destination type and endPoint as GetAuthUrl, plus the code, and answers a
		/// TokenInfo.
		/// </summary>
		[OperationContract]
		ResponseInfo<TokenInfo> ConfirmAuthorization(DestinationType destinationType, string code, string endPoint);

		[OperationContract]
		ResponseInfo<TokenInfo> UpdateTokenInfo(DestinationType destinationType, TokenInfo tokenInfo);

		// Mail and notifications

		[OperationContract]
		ResponseInfo<bool> CheckEmailList(string[] emailList);

		/// <summary>
		/// Answers its TestResultInfo bare, not in a ResponseInfo like the calls around it.
		/// </summary>
		[OperationContract]
		TestResultInfo SendTestEmail(EmailInfo emailInfo, int? jobId);

		[OperationContract]
		ResponseInfo<string> GetEmailOauthUrl(EmailType emailType);

		/// <summary>
		/// The mail counterpart of ConfirmAuthorization: same email type as GetEmailOauthUrl, plus
		/// the code.
		/// </summary>
		[OperationContract]
		ResponseInfo<EmailOauthInfo> ConfirmEmailAuthorization(EmailType emailType, string code);

		[OperationContract]
		ResponseInfo<BaseNotificationChannelInfo> LoadNotificationChannelSettings(int notificationChannelId);

		[OperationContract]
		ResponseInfo<BaseNotificationChannelInfo> LoadDefaultNotificationChannelSettings(NotificationChannelType notificationChannelType);

		[OperationContract]
		ResponseInfo<bool> TestNotificationChannelSettings(BaseNotificationChannelInfo baseNotificationChannelInfo);

		[OperationContract]
		ResponseInfo<int> SaveNotificationChannelSettings(JobNotificationChannelInfo jobNotificationChannelInfo, BaseNotificationChannelInfo baseNotificationChannelInfo);

		[OperationContract]
		ResponseInfo<bool> DeleteJobNotificationChannel(int jobId, int notificationChannelId);

		[OperationContract]
		ResponseInfo<DownAlertInfo> LoadDownAlertInfo();

		[OperationContract]
		ResponseInfo<bool> SaveDownAlertInfo(DownAlertInfo alertInfo);

		// Application

		[OperationContract]
		ResponseInfo<VersionInfo> GetAppVersion();

		[OperationContract]
		ResponseInfo<ClientInfo> GetClient();

		[OperationContract]
		ResponseInfo<AppInfo> GetAppInfo();

		[OperationContract]
		ResponseInfo<AppInfo> UpdateAppInfo(AppInfo appInfo);

		[OperationContract]
		ResponseInfo<AppOptionsInfo> GetAppOptions();

		[OperationContract]
		ResponseInfo<AppOptionsInfo> SetAppOptions(AppOptionsInfo value);

		[OperationContract]
		ResponseInfo<AdsInfo> GetAds(bool force);

		[OperationContract]
		ResponseInfo<bool> TraceError(string message, string stackTrace);

		[OperationContract]
		ResponseInfo<bool> FinishedOperationConfiguration(InoutConfigurationInfo configurationInfo);

		/// <summary>How the last import of a configuration went.</summary>
		[OperationContract]
		ResponseInfo<InoutConfigurationInfo> GetImportConfigurationInfo();

		[OperationContract]
		ResponseInfo<bool> ClearAllOid();

		// Licence

		[OperationContract]
		ResponseInfo<LicenseInfo> GetLicense(bool syncByServer);

		[OperationContract]
		ResponseInfo<LicenseInfo> ActivateLicenseKey(string activationKey);

		[OperationContract]
		ResponseInfo<LicenseInfo> RemoveLicense();

		// Updates

		[OperationContract]
		ResponseInfo<UpdateInfo> CheckUpdate();

		[OperationContract]
		ResponseInfo<string> GetUpdateString();

		[OperationContract]
		ResponseInfo<bool> UpdateNow(bool killApps);

		[OperationContract]
		ResponseInfo<bool> KillAllApps(bool isUpdate);

		// Advanced log

		[OperationContract]
		ResponseInfo<AdvancedLogInfo> LoadAdvancedLogInfo();

		[OperationContract]
		ResponseInfo<AdvancedLogInfo> SaveAdvancedLogInfo(AdvancedLogInfo advancedLogInfo);

		[OperationContract]
		ResponseInfo<bool> SendAdvancedLogToDeveloper();

		[OperationContract]
		ResponseInfo<bool> ClearAdvancedLogFiles();

		// Network

		[OperationContract]
		ResponseInfo<bool> SaveProxySettings(ProxySettingsInfo proxySettingsInfo);

		[OperationContract]
		ResponseInfo<bool> TestWebProxySettings(WebProxySettingsInfo webProxySettingsInfo, bool expect100Continue);

		[OperationContract]
		ResponseInfo<bool> TestFtpProxySettings(FtpProxySettingsInfo ftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue);

		[OperationContract]
		ResponseInfo<bool> TestSFtpProxySettings(SftpProxySettingsInfo sftpProxySettingsInfo, string hostAddress, int port, bool expect100Continue);

		// MySQL tools

		[OperationContract]
		ResponseInfo<MySqlBinPathInfo> GetMySqlBinPathInfo();

		[OperationContract]
		ResponseInfo<bool> StartMySqlBinFilesDownload(string downloadUrl);

		[OperationContract]
		ResponseInfo<bool> CancelMySqlBinFilesDownload(string downloadUrl);
	}
}
