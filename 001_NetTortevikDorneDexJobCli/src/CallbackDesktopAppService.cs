using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.ConnectionResponse;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using PRINORA.Channel.Contract.OperationContract;

namespace Net.Tortevik.DorneDex.Job.Cli
{
    /// <summary>
    /// The own implementation of ICallbackDesktopAppService. The CLI ignores all callbacks.
    /// </summary>
    internal class CallbackDesktopAppService : ICallbackDesktopAppService
    {
        #region Fields

        /// <summary>
        /// Returned unchanged by GetIdentificator; set once in the constructor and never modified.
        /// </summary>
        private readonly string _id;

        #endregion

        #region Constructors / Destructors / Overrides methods

        /// <summary>
        /// The id is kept only so the service side can ask this callback who it is.
        /// </summary>
        internal CallbackDesktopAppService(string id)
        {
            _id = id;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The only callback that returns caller data; every other member is a no-op or a fixed
        /// result.
        /// </summary>
        public string GetIdentificator()
        {
            return _id;
        }

        /// <summary>
        /// Schedule, status, download and restore notifications are received but not acted on,
        /// because the CLI shows no progress.
        /// </summary>
        public void UpdateJobSchedulePoint(int jobId, NextExecutionPoint[] schedulePoints)
        {
        }

        public void UpdateJobStatus(int jobId, JobStatus status, string message = null)
        {
        }

        public void UpdateJobLogDetail(int jobId, long bakupId)
        {
        }

        public void StartFileDownload(long backupObjectId, string fileName, double percentOfDownload)
        {
        }

        public void CloseDownloadSession(long backupObjectId, DownloadEndInfo downloadEndInfo)
        {
        }

        public void ProgressDownload(long backupObjectId, double percentOfDownload, bool isRestoreProcess)
        {
        }

        public void DecompressStart(long backupObjectId)
        {
        }

        public void DecompressEnd(long backupObjectId)
        {
        }

        public void ProgressRestore(long backupObjectId, double percentOfBackup)
        {
        }

        public void StartRestore(long backupObjectId)
        {
        }

        public void EndRestore(string processId, long backupObjectId, ActionResult actionResult, string errorMessage)
        {
        }

        /// <summary>
        /// A manual job start is not reported back to the console; the command's own outcome is
        /// what the user sees.
        /// </summary>
        public void NotifyJobStartedManually(string key, int jobId, long backupId, JobStartManuallyResultState state)
        {
        }

        /// <summary>
        /// Does not end the CLI process; the process ends when the running command returns.
        /// </summary>
        public void StopService()
        {
        }

        public void Ping()
        {
        }

        public void NewJob(int jobId)
        {
        }

        public void CanUpdate()
        {
        }

        /// <summary>
        /// Always false, so the service never treats this callback as an open client.
        /// </summary>
        public bool ExistOpenedClient()
        {
            return false;
        }

        /// <summary>
        /// Always returns 0 and kills nothing, whatever runUpdateRestartScript is.
        /// </summary>
        public int Kill(bool runUpdateRestartScript)
        {
            return 0;
        }

        public void ActiveLog(string pathOfConfiguration)
        {
        }

        public void DeactiveLog(string pathOfConfiguration)
        {
        }

        public void UpdateLicense(LicenseInfo licenseInfo)
        {
        }

        public void OperationConfigurationFinished(InoutConfigurationInfo configurationInfo)
        {
        }

        public void UpdateEmailValidationInfo(ValidationEmailResultInfo[] emailResultInfos)
        {
        }

        public void ErrorChangeDownAlertState(string errorMessage, bool isActiveDownAlert, string emailList)
        {
        }

        public void OnLazyUpdateJob(ConnectionResponseInfo connectionResponseInfo)
        {
        }

        /// <summary>
        /// The download of the MySQL tools is shown by the desktop apps only.
        /// </summary>
        public void MySqlBinFilesDownloadStarted(string downloadUrl)
        {
        }

        public void MySqlBinFilesDownloadProgress(string downloadUrl, double percent, MySqlBinFilesDownloadStage stage)
        {
        }

        public void MySqlBinFilesDownloadEnded(string downloadUrl, ActionResult result, string errorMessage, string binPath)
        {
        }

        #endregion
    }
}
