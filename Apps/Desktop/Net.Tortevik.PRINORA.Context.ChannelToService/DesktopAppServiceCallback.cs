using System.ServiceModel;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.ConnectionResponse;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using System;
using PRINORA.Channel.Contract.OperationContract;

namespace Net.Tortevik.PRINORA.Context.ChannelToService
{
	/// <summary>
	/// The desktop app's side of the desktop channel: each notification of the service is handed
	/// on, by name and with its arguments, to whoever listens (<see cref="Notified"/>), on the
	/// channel's thread. The identity is the one the app gave itself at start.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class DesktopAppServiceCallback : ICallbackDesktopAppService
	{
		private readonly string _id;

		public DesktopAppServiceCallback(string id)
		{
			_id = id;
		}

		/// <summary>
		/// Raised on the channel's thread, possibly for several calls at once
		/// (ConcurrencyMode.Multiple, no synchronization context). Listeners must move to the UI
		/// thread themselves.
		/// </summary>
		public event EventHandler<CallbackEventArgs> Notified;

		/// <summary>
		/// Listeners match on the method name taken by nameof and on argument position. Renaming a
		/// method or reordering its arguments therefore breaks them.
		/// </summary>
		private void Raise(string name, params object[] args)
		{
			Notified?.Invoke(this, new CallbackEventArgs(name, args));
		}

		public string GetIdentificator()
		{
			return _id;
		}

		public void UpdateJobSchedulePoint(int jobId, NextExecutionPoint[] schedulePoints)
		{
			Raise(nameof(UpdateJobSchedulePoint), jobId, schedulePoints);
		}

		public void UpdateJobStatus(int jobId, JobStatus status, string message = null)
		{
			// The message goes in even when null, so Args always holds three entries.
			Raise(nameof(UpdateJobStatus), jobId, status, message);
		}

		public void UpdateJobLogDetail(int jobId, long bakupId)
		{
			Raise(nameof(UpdateJobLogDetail), jobId, bakupId);
		}

		public void StartFileDownload(long backupObjectId, string fileName, double percentOfDownload)
		{
			Raise(nameof(StartFileDownload), backupObjectId, fileName, percentOfDownload);
		}

		public void CloseDownloadSession(long backupObjectId, DownloadEndInfo downloadEndInfo)
		{
			Raise(nameof(CloseDownloadSession), backupObjectId, downloadEndInfo);
		}

		public void ProgressDownload(long backupObjectId, double percentOfDownload, bool isRestoreProcess)
		{
			Raise(nameof(ProgressDownload), backupObjectId, percentOfDownload, isRestoreProcess);
		}

		public void DecompressStart(long backupObjectId)
		{
			Raise(nameof(DecompressStart), backupObjectId);
		}

		public void DecompressEnd(long backupObjectId)
		{
			Raise(nameof(DecompressEnd), backupObjectId);
		}

		public void ProgressRestore(long backupObjectId, double percentOfBackup)
		{
			Raise(nameof(ProgressRestore), backupObjectId, percentOfBackup);
		}

		public void StartRestore(long backupObjectId)
		{
			Raise(nameof(StartRestore), backupObjectId);
		}

		public void EndRestore(string processId, long backupObjectId, ActionResult actionResult, string errorMessage)
		{
			Raise(nameof(EndRestore), processId, backupObjectId, actionResult, errorMessage);
		}

		public void NotifyJobStartedManually(string key, int jobId, long backupId, JobStartManuallyResultState state)
		{
			Raise(nameof(NotifyJobStartedManually), key, jobId, backupId, state);
		}

		public void StopService()
		{
			Raise(nameof(StopService));
		}

		/// <summary>
		/// Does nothing: returning normally is the whole answer to a ping.
		/// </summary>
		public void Ping()
		{
			
		}

		public void NewJob(int jobId)
		{
			Raise(nameof(NewJob), jobId);
		}

		public void CanUpdate()
		{
			Raise(nameof(CanUpdate));
		}

		/// <summary>
		/// Answers true whenever the call reaches the app at all.
		/// </summary>
		public bool ExistOpenedClient()
		{
			return true;
		}

		public int Kill(bool runUpdateRestartScript)
		{
			// Listeners are told first, and the service then gets 0 whatever they did.
			Raise(nameof(Kill), runUpdateRestartScript);
			return 0;
		}

		public void ActiveLog(string pathOfConfiguration)
		{
			Raise(nameof(ActiveLog), pathOfConfiguration);
		}

		public void DeactiveLog(string pathOfConfiguration)
		{
			Raise(nameof(DeactiveLog), pathOfConfiguration);
		}

		public void UpdateLicense(LicenseInfo licenseInfo)
		{
			Raise(nameof(UpdateLicense), licenseInfo);
		}

		public void OperationConfigurationFinished(InoutConfigurationInfo configurationInfo)
		{
			Raise(nameof(OperationConfigurationFinished), configurationInfo);
		}

		public void UpdateEmailValidationInfo(ValidationEmailResultInfo[] emailResultInfos)
		{
			Raise(nameof(UpdateEmailValidationInfo), emailResultInfos);
		}

		public void ErrorChangeDownAlertState(string errorMessage, bool isActiveDownAlert, string emailList)
		{
			Raise(nameof(ErrorChangeDownAlertState), errorMessage, isActiveDownAlert, emailList);
		}

		public void OnLazyUpdateJob(ConnectionResponseInfo connectionResponseInfo)
		{
			Raise(nameof(OnLazyUpdateJob), connectionResponseInfo);
		}

		public void MySqlBinFilesDownloadStarted(string downloadUrl)
		{
			Raise(nameof(MySqlBinFilesDownloadStarted), downloadUrl);
		}

		public void MySqlBinFilesDownloadProgress(string downloadUrl, double percent, MySqlBinFilesDownloadStage stage)
		{
			Raise(nameof(MySqlBinFilesDownloadProgress), downloadUrl, percent, stage);
		}

		public void MySqlBinFilesDownloadEnded(string downloadUrl, ActionResult result, string errorMessage, string binPath)
		{
			Raise(nameof(MySqlBinFilesDownloadEnded), downloadUrl, result, errorMessage, binPath);
		}
	}
}
