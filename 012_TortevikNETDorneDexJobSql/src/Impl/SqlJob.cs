/*
 * SqlJob fills the job base's extension points with SQL Server handlers for the database, cleanup,
 * destination, schedule and scripting. Before errors reach the base logging and tracing, it turns
 * known SQL and network failures into clearer exceptions. JobInfo holds the job's database backup
 * info and creates it lazily when first read. It links that info back to itself and unlinks any
 * info it replaces.
 */
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using System;
using System.Data.SqlClient;
using System.Net;
using System.Security.Principal;
using System.Xml.Serialization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    using Job = global::Net.Tortevik.DorneDex.Job.Business.Common.Job;

    /// <summary>
    /// Represents Sql Server related job.
    /// </summary>
    public class SqlJob : global::Net.Tortevik.DorneDex.Job.Business.Base.JobBase
    {
        #region Constants

        /// <summary>
        /// Algorithm ids compared against the value from the configuration service in
        /// DoCreateCleanupHandler. DefaultAlgorithmId equals the destination search id.
        /// </summary>
        internal const short DestinationSearchAlgorithmId = 1;
        internal const short ServiceCheckAlgorithmId = 2;
        internal const short DestinationAndDbAlgorithmId = 3;

        internal const short DefaultAlgorithmId = DestinationSearchAlgorithmId;

        #endregion

        #region Constructors

        public SqlJob(IJobInfo info) : base(info)
        {
        }

        #endregion

        #region Methods

        protected override IDatabaseHandler DoCreateDatabaseHandler()
        {
            return new DatabaseHandler(this);
        }

        protected override ICleanupHandler DoCreateCleanupHandler()
        {
            // Passes DestinationSearchAlgorithmId to the configuration service call. A null
            // result, the three known ids and any other value all produce a new SqlCleanupHandler.
            var algorithmId = WcfExtensions.UsingF(LocalChannels.CreateConfigurationServiceFactory(), x => x.GetAlgorithmId(DestinationSearchAlgorithmId), true);
            if (!algorithmId.HasValue)
            {
                return new SqlCleanupHandler();
            }
            switch (algorithmId.Value)
            {
                case DestinationSearchAlgorithmId:
                case ServiceCheckAlgorithmId:
                case DestinationAndDbAlgorithmId:
                    return new SqlCleanupHandler();
                default:
                    return new SqlCleanupHandler();
            }
        }

        protected override IDestinationHandler DoCreateDestinationHandler()
        {
            return new global::Net.Tortevik.DorneDex.Job.Core.DestinationHandler();
        }

        protected override IScheduleInfo DoLoadSchedule()
        {
            // The schedule is looked up by the job's id, so JobInfo must carry a valid Id by this
            // point.
            return ScheduleInfo.LoadSchedule(JobInfo.Id);
        }

        protected override global::Net.Tortevik.DorneDex.Job.Core.Scripting.IScriptExecutor DoCreateScriptExecutor()
        {
            return new ScriptExecutor();
        }

        /// <summary>
        /// Maps a run failure to stored error info: DorneDexException keeps its own info,
        /// SqlException carries the server error number, and anything else becomes
        /// JobRunHandlerFailed with code 1.
        /// </summary>
        protected override ExceptionInfo CreateRunJobExceptionInfo(Exception exception)
        {
            switch (exception)
            {
                case DorneDexException dorneDexException:
                    return dorneDexException.Info;
                case SqlException sqlException:
                    return MessageResource.CreateJobExceptionInfo(MessageCode.SqlServerError, sqlException.Number);
                default:
                    return MessageResource.CreateJobExceptionInfo(MessageCode.JobRunHandlerFailed, 1);
            }
        }

        protected override void TraceJobError(IJobRunInfo runInfo, ExceptionInfo errorInfo, Exception exception)
        {
            // Translates the exception first, so the base trace records the friendlier message
            // while the original stays available as inner exception.
            var validatedException = ValidateException(exception);

            base.TraceJobError(runInfo, errorInfo, validatedException);
        }

        public override void LogException(IJobRunInfo runInfo, string database, IDbBackupType currentBackupType, Exception exception)
        {
            // Both LogException overloads apply the same translation before handing off to the
            // base implementation.
            var validatedException = ValidateException(exception);

            base.LogException(runInfo, database, currentBackupType, validatedException);
        }

        public override void LogException(IJobRunInfo runInfo, string database, IDbBackupType currentBackupType, Exception exception, string helpLink)
        {
            var validatedException = ValidateException(exception);

            base.LogException(runInfo, database, currentBackupType, validatedException, helpLink);
        }

        /// <summary>
        /// Turns specific SqlException numbers into InvalidOperationException with a localized
        /// message and the original as inner exception. For example, number 18456 becomes
        /// Cli_SqlLoginFailedError. A WebException is returned as the same object, only tagged on
        /// name resolution failure. Any other exception passes through unchanged.
        /// </summary>
        protected static Exception ValidateException(Exception error)
        {
            switch (error)
            {
                case SqlException sqlException:
                    switch (sqlException.Number)
                    {
                        case 3271:
                            return new InvalidOperationException(Strings.Job_BackupFolderNotEnoughSpaceMessage, error);
                        case 18456:
                            return new InvalidOperationException(Strings.Cli_SqlLoginFailedError, error);
                        default:
                            return error;
                    }
                case WebException webException:
                    if (webException.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        // Exception.Data.Add throws when the key already exists, so the same
                        // WebException object cannot go through this branch twice without failing.
                        webException.Data.Add("DorneDex_Exception_Suffix", Strings.Job_WebResolutionError);
                    }
                    return error;
            }
            return error;
        }
        #endregion
    }

    /// <summary>
    /// Represents database related job information.
    /// </summary>
    public class JobInfo : global::Net.Tortevik.DorneDex.Job.Business.Base.JobInfoBase
    {
        #region Fields

        /// <summary>
        /// Volatile so the unlocked first read in the getter sees a fully linked instance.
        /// </summary>
        private volatile IDatabaseBackupInfo _databaseConnectionInfo;

        #endregion

        #region Constructors

        public JobInfo()
        {
        }

        #endregion

        #region Properties

        [XmlElement("DatabaseBackupInfo")]
        [XmlDataType(typeof(DatabaseBackupInfo))]
        public override IDatabaseBackupInfo DatabaseBackupInfo
        {
            get
            {
                // Lazy creation links the new object to this JobInfo before publishing it to the
                // field, so no thread sees it without its back-link. No PropertyChanged is raised
                // here.
                if (_databaseConnectionInfo == null)
                {
                    lock (SyncRoot)
                    {
                        if (_databaseConnectionInfo == null)
                        {
                            var databaseConnectionInfo = new DatabaseBackupInfo();
                            SetDatabaseBackupInfo(databaseConnectionInfo);
                            _databaseConnectionInfo = databaseConnectionInfo;
                        }
                    }
                }

                return _databaseConnectionInfo;
            }
            set
            {
                // Assigning the same reference does nothing and raises no event.
                if (_databaseConnectionInfo == value) return;

                if (_databaseConnectionInfo != null)
                {
                    // Unlinks the old info first, so it no longer points at this JobInfo after
                    // being replaced.
                    DropDatabaseBackupInfo(_databaseConnectionInfo);
                }

                _databaseConnectionInfo = value;

                if (_databaseConnectionInfo != null)
                {
                    SetDatabaseBackupInfo(_databaseConnectionInfo);
                }

                RaisePropertyChanged("DatabaseBackupInfo");
            }
        }

        private void SetDatabaseBackupInfo(IDatabaseBackupInfo info)
        {
            // Only infos derived from DatabaseBackupInfoBase get a back-link; other
            // implementations are stored without one.
            if (info is Job.DatabaseBackupInfoBase jobDbBackupInfo)
            {
                jobDbBackupInfo.JobInfo = this;
            }
        }

        private void DropDatabaseBackupInfo(IDatabaseBackupInfo info)
        {
            // Only instances of DatabaseBackupInfo are unlinked; other types keep whatever JobInfo
            // they had.
            if (info is DatabaseBackupInfo dbInfo)
            {
                dbInfo.JobInfo = null;
            }
        }

        #endregion
    }
}
