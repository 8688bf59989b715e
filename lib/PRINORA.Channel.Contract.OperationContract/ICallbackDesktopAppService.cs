using System.ServiceModel;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.ConnectionResponse;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;

namespace PRINORA.Channel.Contract.OperationContract
{
	/// <summary>
	/// What the service tells the clients connected to it over the desktop channel (the desktop
	/// apps and the command line): job states and schedules, the progress of downloads and
	/// restores, licence and configuration changes, and requests to close or update. The
	/// notifications are one-way; the calls that answer (identity, open client, kill, ping) wait
	/// for the client.
	/// </summary>
	[ServiceContract]
	public interface ICallbackDesktopAppService
	{
		[OperationContract]
		string GetIdentificator();

		[OperationContract(IsOneWay = true)]
		void UpdateJobSchedulePoint(int jobId, NextExecutionPoint[] schedulePoints);

		[OperationContract(IsOneWay = true)]
		void UpdateJobStatus(int jobId, JobStatus status, string message = null);

		[OperationContract(IsOneWay = true)]
		void UpdateJobLogDetail(int jobId, long bakupId);

		[OperationContract(IsOneWay = true)]
		void StartFileDownload(long backupObjectId, string fileName, double percentOfDownload);

		[OperationContract(IsOneWay = true)]
		void CloseDownloadSession(long backupObjectId, DownloadEndInfo downloadEndInfo);

		[OperationContract(IsOneWay = true)]
		void ProgressDownload(long backupObjectId, double percentOfDownload, bool isRestoreProcess);

		[OperationContract(IsOneWay = true)]
		void DecompressStart(long backupObjectId);

		[OperationContract(IsOneWay = true)]
		void DecompressEnd(long backupObjectId);

		[OperationContract(IsOneWay = true)]
		void ProgressRestore(long backupObjectId, double percentOfBackup);

		[OperationContract(IsOneWay = true)]
		void StartRestore(long backupObjectId);

		[OperationContract(IsOneWay = true)]
		void EndRestore(string processId, long backupObjectId, ActionResult actionResult, string errorMessage);

		[OperationContract(IsOneWay = true)]
		void NotifyJobStartedManually(string key, int jobId, long backupId, JobStartManuallyResultState state);

		[OperationContract(IsOneWay = true)]
		void StopService();

		/// <summary>
		/// Its action is not the desktop service's own Ping's (a callback's default action takes the
		/// service contract's name), which Mono's duplex proxy would take for that call's answer.
		/// </summary>
		[OperationContract(Action = "http://tempuri.org/ICallbackDesktopAppService/Ping", ReplyAction = "http://tempuri.org/ICallbackDesktopAppService/PingResponse")]
		void Ping();

		[OperationContract(IsOneWay = true)]
		void NewJob(int jobId);

		[OperationContract(IsOneWay = true)]
		void CanUpdate();

		[OperationContract]
		bool ExistOpenedClient();

		[OperationContract]
		int Kill(bool runUpdateRestartScript);

		[OperationContract(IsOneWay = true)]
		void ActiveLog(string pathOfConfiguration);

		[OperationContract(IsOneWay = true)]
		void DeactiveLog(string pathOfConfiguration);

		[OperationContract(IsOneWay = true)]
		void UpdateLicense(LicenseInfo licenseInfo);

		[OperationContract(IsOneWay = true)]
		void OperationConfigurationFinished(InoutConfigurationInfo configurationInfo);

		[OperationContract(IsOneWay = true)]
		void UpdateEmailValidationInfo(ValidationEmailResultInfo[] emailResultInfos);

		[OperationContract(IsOneWay = true)]
		void ErrorChangeDownAlertState(string errorMessage, bool isActiveDownAlert, string emailList);

		[OperationContract(IsOneWay = true)]
		void OnLazyUpdateJob(ConnectionResponseInfo connectionResponseInfo);

		[OperationContract(IsOneWay = true)]
		void MySqlBinFilesDownloadStarted(string downloadUrl);

		[OperationContract(IsOneWay = true)]
		void MySqlBinFilesDownloadProgress(string downloadUrl, double percent, MySqlBinFilesDownloadStage stage);

		[OperationContract(IsOneWay = true)]
		void MySqlBinFilesDownloadEnded(string downloadUrl, ActionResult result, string errorMessage, string binPath);
	}
}
