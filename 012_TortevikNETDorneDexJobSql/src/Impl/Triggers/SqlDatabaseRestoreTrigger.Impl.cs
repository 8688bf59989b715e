/*
 * Restores SQL databases on an agent from the backups recorded in a job run. DoRun checks the
 * backup-type filter, then resolves the agent and destination. For each source-to-destination
 * database pair it finds a successful backup record, makes sure that record has a remote backup
 * object id, and sends a restore request message to the agent. When WaitForComplete is set, it
 * polls first for the agent's reply and then for the restore status, and it cancels the message if
 * the wait is cancelled. The configurable settings are XML-serialized properties that are created
 * lazily under one shared lock object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common;
using Net.Tortevik.DorneDex.Job.Business;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Triggers;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Messages.Client.Core.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Backup;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job.Restore;
using Net.Tortevik.DorneDex.Messages.Data.Job.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using Tortevik.SqlServerMeta;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.Provider.Data;
using ConfigChannels = Net.Tortevik.DorneDex.Defs.Communication.LocalChannels;
using Strings = Net.Tortevik.DorneDex.Client.Resources.Data.Strings;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Triggers
{
    /// <summary>
    /// Trigger that starts database restores on a remote agent once a job run has produced backups;
    /// its settings come from the XML-serialized properties declared below.
    /// </summary>
    public class SqlDatabaseRestoreTrigger : SqlJobTriggerBase, IDatabaseRestoreTrigger
    {

        #region Constructor

        /// <summary>
        /// Parameterless constructor; it chains to the job-info constructor with null and then sets
        /// up the lock object and defaults.
        /// </summary>
        public SqlDatabaseRestoreTrigger()
            : this(null)
        {
            _syncRoot = new object();
            InitializeInstance(this);
        }

        /// <summary>
        /// Every property getter below locks on _syncRoot, so it must be created here before any
        /// property is read.
        /// </summary>
        public SqlDatabaseRestoreTrigger(IJobInfo jobInfo)
            : base(jobInfo)
        {
            _syncRoot = new object();
            InitializeInstance(this);
        }

        /// <summary>
        /// Shared defaults for both constructors: applications are disconnected from the target
        /// database, and DefaultTimeout is five minutes.
        /// </summary>
        private static void InitializeInstance(SqlDatabaseRestoreTrigger value)
        {
            value.DisconnectApplications = true;
            value.DefaultTimeout = new TimeSpan(0, 5, 0);
        }


        #endregion


        #region Public Method

        /// <summary>
        /// Runs the restore for every entry in Databases against the destination named by
        /// DestinationGlobalId. It stops on the first thrown error; missing or failed backups are
        /// only logged and skipped.
        /// </summary>
        protected override void DoRun(IJob job, IJobRunInfo jobRunInfo, IJobRunReport jobRunReport)
        {
            NLog.Logger logger = Log;
            logger.Debug("{0}. TriggerTypeId: \"{1}\"; TriggerId: \"{2}\"", "DoRun", TriggerTypeId, TriggerId);

            // An empty BackupTypes collection means no type filter, so every database backup in
            // the run qualifies.
            var backupTypes = BackupTypes;
            if (backupTypes.Count > 0)
            {
                // If a filter is set but no backup object in this run has any of the selected
                // types, nothing is restored and the method returns early.
                if (!jobRunReport.BackupObjects.Any(x => backupTypes.Any(x1 => x1.ObjectType == x.Record.ObjectType)))
                {
                    logger.Debug("{0}. The object types are not selected for restore");
                    return;
                }
            }

            jobRunInfo.Logger.LogDebug("Job_RestoreDatabasesByTrigger");

            // Overall time budget for the whole run; it is only enforced when the stopwatch
            // exists.
            TimeSpan timeout = Timeout ?? GetDefaultTimeout();
            // The stopwatch is created only when waiting for completion, so without waiting the
            // timeout checks below are skipped and requests are just sent.
            Stopwatch sw = WaitForComplete ? new Stopwatch() : null;
            sw?.Start();
            try
            {
                logger.Debug("{0}. Destination Id {1}.", "DoRun", DestinationGlobalId);
                // The agent is looked up through the configuration service; a null result means
                // the AgentId is unknown.
                AgentShortInfo agent = ConfigChannels.CreateConfigurationServiceFactory().UsingF(f => f.GetAgentShortInfo(AgentId), true);
                if (agent == null)
                {
                    throw new InvalidOperationException(Strings.Job_AgentNotFoundError);
                }

                // Builds the id with local part 0 and the configured global id; the same value
                // finds the job destination and matches backup records by DestinationId.
                SyncToGlobalDB.DestinationId destinationId = new SyncToGlobalDB.DestinationId(0, DestinationGlobalId);

                JobDestinationData jobDestination = job.JobInfo.Destinations.FirstOrDefault(x => Equals(x.Configuration.Id, destinationId));
                if (jobDestination == null)
                {
                    throw new InvalidOperationException(Strings.Job_TriggerRestoreNullDestinationError);
                }

                // The destination object is disposed when the loop over all databases ends, so
                // every request in this run is built while it is alive.
                using (IDestination destination = jobDestination.Configuration.CreateDestination())
                {
                    jobRunInfo.Logger.LogInfo("Job_RestoreDatabasesByTrigger3",
                        "Computer", agent.AgentName, "DestinationType", destination.Name, "DestinationConfiguration",
                        jobDestination.Configuration.Name);

                    // The active and deleted checks run after the first log entry, so the log
                    // still names the computer and destination when the run fails here.
                    if (!agent.IsActive)
                    {
                        throw new InvalidOperationException(string.Format(Strings.Job_AgentIsNotActiveError1, agent.AgentName));
                    }

                    if (agent.IsDeleted)
                    {
                        throw new InvalidOperationException(string.Format(Strings.Job_AgentDeletedError1, agent.AgentName));
                    }

                    DestinationDataInfo destinationInfo;
                    string connectionInfo;
                    // One serializer produces both the destination data info and the connection
                    // string form; both are computed once and reused for every database.
                    using (XDataSerializer serializer = new XDataSerializer(true))
                    {
                        destinationInfo = jobDestination.Configuration.ToDataInfo(serializer);
                        connectionInfo = serializer.Serialize(ConnectionInfo, null);
                    }
                    // The agent identificator supplies the AgentKey placed on each outgoing
                    // message.
                    AgentIdentificator agentIdentificator = ConfigChannels.CreateConfigurationServiceFactory().UsingF(x => x.GetAgentIdentificator(), true);
                    JobCredentials credentials = JobCredentials;

                    foreach (DatabaseMoveInfo database in Databases)
                    {
                        logger.Debug("{0}. Start restore. Source database {1}. Destination database {2}.", "DoRun", database.SourceDatabase, database.DestinationDatabase);

                        // The elapsed time is checked before each database, so a run that is over
                        // budget stops before sending another request.
                        if (sw != null && sw.Elapsed > timeout)
                        {
                            throw new TimeoutException();
                        }

                        // Takes the first record whose object name equals the source database,
                        // whose type is a database type, and whose destination equals
                        // destinationId.
                        BackupObjectRec rec = jobRunReport.BackupObjects.FirstOrDefault(
                            x => x.Record.ObjectName == database.SourceDatabase && BackupDataDefs.IsDatabase(x.Record.ObjectType) && Equals(x.Record.DestinationId, destinationId));

                        // With a filter, a found record of a type not in BackupTypes is skipped
                        // silently. For example, if the filter holds only full backups and the
                        // record is a differential, this database is not restored and nothing is
                        // logged.
                        if (rec != null && backupTypes.Count > 0 && backupTypes.All(x => x.ObjectType != rec.Record.ObjectType))
                        {
                            continue;
                        }

                        jobRunInfo.Logger.LogInfo("Job_RestoreDatabaseByTrigger3",
                            "Computer", agent.AgentName, "SourceDatabase", database.SourceDatabase,
                            "DestinationDatabase", database.DestinationDatabase);

                        // A missing backup is logged as an error, but the loop continues with the
                        // next database instead of failing the run.
                        if (rec == null)
                        {
                            jobRunInfo.Logger.LogErrorEx("Job_RestoreDatabaseByTriggerBackupNotFoundd5",
                                "Computer", agent.AgentName, "SourceDatabase", database.SourceDatabase, "DestinationDatabase",
                                database.DestinationDatabase, "DestinationType", destination.Name, "DestinationConfiguration", jobDestination.Configuration.Name);
                            continue;
                        }
                        else if (!rec.Record.IsSuccess)
                        {
                            jobRunInfo.Logger.LogErrorEx("Job_RestoreDatabaseByTriggerBackupFailed5",
                                "Computer", agent.AgentName, "SourceDatabase", database.SourceDatabase, "DestinationDatabase",
                                database.DestinationDatabase, "DestinationType", destination.Name, "DestinationConfiguration", jobDestination.Configuration.Name);
                            continue;
                        }

                        // The restore request needs a remote BackupObjectId; this branch fetches
                        // it or forces an upload of the run's backup so that one exists.
                        if (!rec.BackupObjectId.HasValue)
                        {
                            logger.Debug("{0}. Loading backup object info...", "DoRun");

                            //BackupObjectId должен быть, иначе - ошибка
                            BackupObjectInfo backupObjectInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF(x => x.LoadBackupObjectInfo(
                                rec.LocalBackupId, destinationId, rec.Record.ObjectType, rec.Record.ObjectName));

                            // The id is already known remotely, so it is stored on the record for
                            // this and any later use.
                            if (backupObjectInfo != null && backupObjectInfo.BackupObjectId.HasValue)
                            {
                                logger.Debug("{0}. BackupObjectId: \"{1}\"", "Run", backupObjectInfo.BackupObjectId);
                                rec.BackupObjectId = backupObjectInfo.BackupObjectId;
                            }
                            else if (jobRunInfo.LocalBackupId.HasValue)
                            {
                                long localBackupId = jobRunInfo.LocalBackupId.Value;

                                logger.Debug("{0}. Remote backup object id is null. Saving the backup... LocalBackupId: \"{1}\"", "DoRun", jobRunInfo.LocalBackupId);
                                LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.UploadJobBackup(localBackupId, false, null));

                                backupObjectInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF(x => x.LoadBackupObjectInfo(
                                    rec.LocalBackupId, destinationId, rec.Record.ObjectType, rec.Record.ObjectName));

                                if (backupObjectInfo != null && backupObjectInfo.BackupObjectId.HasValue)
                                {
                                    logger.Debug("{0}. BackupObjectId: \"{1}\"", "DoRun", backupObjectInfo.BackupObjectId);
                                    rec.BackupObjectId = backupObjectInfo.BackupObjectId;
                                }
                                else
                                {
                                    // Still no id after the upload; the error message
                                    // distinguishes between a null record and a null
                                    // BackupObjectId.
                                    logger.Warn("{0}. Remote backup id is null. Throwing the exception...", "DoRun");
                                    throw new InvalidOperationException(string.Format(Strings.Ws_ObjectLoadError2, "BackupObjectInfo",
                                        backupObjectInfo == null ? Strings.Ws_RecordNullMessage : string.Format(Strings.Wc_PropertyIsNullError2, "BackupObjectId", "BackupObjectInfo")));
                                }
                            }
                            else
                            {
                                throw new InvalidOperationException("Local backup id is null");
                            }
                        }
                        else
                        {
                            logger.Debug("{0}. Backup object id is null.", "DoRun");
                        }

                        // The destination info is shared by all iterations. Its LocalId is
                        // temporarily replaced with GlobalId for the web data copy, and the saved
                        // value is restored after sending.
                        int localId = destinationInfo.DestinationId.LocalId;
                        destinationInfo.DestinationId.LocalId = destinationInfo.DestinationId.GlobalId;

                        // BackupObjectId.Value is safe to read here because every path above
                        // either found an id, stored one, or threw.
                        RestoreDataInfo dataInfo = new RestoreDataInfo
                        {
                            ObjectName = database.DestinationDatabase,
                            ArchivesPassword = job.JobInfo.CompressionInfo.Password,
                            DestinationInfo = destinationInfo.ToWebDataInfo(),
                            DisconnectApplications = DisconnectApplications,
                            JobCredentialsId = JobCredentialsId,
                            ConnectionInfo = connectionInfo,
                            Domain = credentials.Domain,
                            UserName = credentials.UserName,
                            Password = credentials.Password,
                            BackupObjectId = rec.BackupObjectId.Value
                        };
                        // The request is addressed to the agent rather than the server, and a
                        // response is expected; Data carries the string form of the restore info.
                        DataMessage message = new DataMessage
                        {
                            AgentKey = agentIdentificator.AgentKey,
                            ReceiverId = AgentId,
                            IsToServer = false,
                            IsResponseExpected = true,
                            MessageType = dataInfo.MessageType,
                            Data = dataInfo.ToString()
                        };
                        // SendMessage returns a reference that is used later to poll for the reply
                        // and the restore status, and to cancel the request.
                        DataMessageRef messageRef = LocalChannels.CreateClientTraceChannelFactory().UsingF(f => f.SendMessage(message));
                        destinationInfo.DestinationId.LocalId = localId;

                        logger.Debug("{0}. Message id {1}. ", "DoRun", messageRef.MessageId);

                        // Without WaitForComplete, the loop moves on right after sending, so
                        // restores for several databases can be pending on the agent at the same
                        // time.
                        if (WaitForComplete)
                        {
                            try
                            {
                                // Waits for the agent's reply, bounded by the overall timeout, and
                                // parses its Data as the result of accepting the request.
                                DataActionResult result = DataActionResult.CreateInstance(
                                    WaitForMessageToServer(jobRunInfo, messageRef, () => sw == null || sw.Elapsed <= timeout).Data);

                                // Error precedence is: the carried exception first, then a
                                // non-empty message, then the generic unknown-restore text.
                                if (!result.IsSuccess)
                                {
                                    if (result.Error != null)
                                    {
                                        throw result.Error;
                                    }
                                    else if (!string.IsNullOrEmpty(result.Message))
                                    {
                                        throw new InvalidOperationException(result.Message);
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException(Strings.Job_UnknownRestoreError);
                                    }
                                }

                                logger.Debug("{0}. Message to server isSuccess.", "DoRun");

                                // Sliding expiry used by the restore wait when no stopwatch
                                // exists. Each new LastRequestAt value pushes it DefaultTimeout
                                // further out; for example, with five minutes, a ping at minute 4
                                // moves the expiry from minute 5 to minute 9.
                                DateTime expires = DateTime.UtcNow.Add(DefaultTimeout);
                                DateTime? pingAt = null;
                                RestoreInfo restoreInfo = WaitForRestore(jobRunInfo, messageRef, ri =>
                                {
                                    // When the stopwatch exists, only the overall budget decides,
                                    // and agent pings do not extend it.
                                    if (sw != null)
                                    {
                                        return sw.Elapsed <= timeout;
                                    }

                                    if (ri.LastRequestAt != null && pingAt != ri.LastRequestAt)
                                    {
                                        expires = DateTime.UtcNow.Add(DefaultTimeout);
                                        pingAt = ri.LastRequestAt;
                                        return true;
                                    }

                                    return expires > DateTime.UtcNow;
                                });

                                logger.Debug("{0}. Restore success.", "DoRun");

                                // WaitForRestore returns on either Successfull or Aborted, so an
                                // aborted restore must be turned into an error here.
                                if (restoreInfo.Status == RestoreStatus.Aborted)
                                {
                                    throw new InvalidOperationException(string.IsNullOrEmpty(restoreInfo.Message) ? Strings.Job_UnknownRestoreError : restoreInfo.Message);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                try
                                {
                                    LocalChannels.CreateClientTraceChannelFactory().UsingF(client => client.CancelMessage(messageRef, true));
                                }
                                catch (Exception err)
                                {
                                    jobRunInfo.Logger.LogError(err, "Job_RestoreCancelError3", "Database",
                                        database.DestinationDatabase, "Computer", agent.AgentName, "Error", err.GetFullMessage());
                                }

                                throw;
                            }
                            catch (Exception err)
                            {
                                jobRunInfo.Logger.LogError(err, "Job_RestoreCancelError3", "Database",
                                    database.DestinationDatabase, "Computer", agent.AgentName, "Error", err.GetFullMessage());
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                logger.Error(err, "DoRun");
                logger.Debug("{0}. Rethrowing the exception", "DoRun");
                throw;
            }
            finally
            {
                sw?.Stop();
            }
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Length of the sliding inactivity window used while waiting for a restore without a
        /// stopwatch; it is set to five minutes by InitializeInstance.
        /// </summary>
        public TimeSpan DefaultTimeout { get; set; }

        #endregion


        #region Private Method

        /// <summary>
        /// Polls the restore trace service every 10 seconds until a status for the message is
        /// Successfull or Aborted; a null status keeps the loop going.
        /// </summary>
        private static RestoreInfo WaitForRestore(IJobRunInfo jobRunInfo, DataMessageRef messageRef, Func<RestoreInfo, bool> checkTimeout)
        {
            NLog.Logger logger = Log;
            logger.Debug("WaitForRestore");

            RestoreInfo result = LocalChannels.CreateRestoreTraceConnection().UsingF(f =>
            {
                RestoreInfo restoreInfo;
                do
                {
                    // Checked before each sleep, so a closing process stops the wait with its
                    // close code within one polling interval.
                    if (jobRunInfo.ProcessCloseCode.HasValue)
                    {
                        throw new JobCancelledException(jobRunInfo.ProcessCloseCode.Value);
                    }

                    Thread.Sleep(10000);
                    restoreInfo = f.GetInfoByMessage(messageRef);

                    // The timeout check receives the latest status, which may be null, so the
                    // caller can extend its deadline when the agent reports activity.
                    if (!checkTimeout(restoreInfo))
                    {
                        throw new TimeoutException();
                    }
                } while (restoreInfo == null || (restoreInfo.Status != RestoreStatus.Successfull && restoreInfo.Status != RestoreStatus.Aborted));

                return restoreInfo;
            });

            logger.Debug("WaitForRestore. Return.");
            return result;
        }

        /// <summary>
        /// Polls every 3 seconds until the message behind messageRef is flagged IsToServer, which
        /// the request sent by DoRun was not. That flag marks the agent's reply.
        /// </summary>
        private static DataMessage WaitForMessageToServer(IJobRunInfo jobRunInfo, DataMessageRef messageRef, Func<bool> checkTimeout)
        {
            NLog.Logger logger = Log;
            logger.Debug("WaitForMessageToServer");

            DataMessage result = LocalChannels.CreateClientTraceChannelFactory().UsingF(f =>
            {
                DataMessage message;
                do
                {
                    if (jobRunInfo.ProcessCloseCode.HasValue)
                    {
                        throw new JobCancelledException(jobRunInfo.ProcessCloseCode.Value);
                    }

                    Thread.Sleep(3000);

                    // Unlike WaitForRestore, the budget is checked before fetching, so an expired
                    // timeout throws without another service call.
                    if (!checkTimeout())
                    {
                        throw new TimeoutException();
                    }

                    message = f.GetMessage(messageRef);
                } while (!message.IsToServer);

                return message;
            });

            logger.Debug("{0}. Return. ", "WaitForMessageToServer");
            return result;
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Source and destination database pairs to restore. The getter creates an empty collection
        /// on first read, using double-checked locking on _syncRoot.
        /// </summary>
        [XmlArray("Databases")]
        [XmlArrayItem("Database", Type = typeof(DatabaseMoveInfo))]
        [XmlDataType(typeof(ObservableCollection<DatabaseMoveInfo>))]
        public ICollection<DatabaseMoveInfo> Databases
        {
            get
            {
                if (_databases == null)
                {
                    lock (_syncRoot)
                    {
                        if (_databases == null)
                        {
                            _databases = new ObservableCollection<DatabaseMoveInfo>();
                        }
                    }
                }

                return _databases;
            }
            set
            {
                // The setter only raises PropertyChanged when a different collection instance is
                // assigned; changes to items inside the same instance do not raise it here.
                if (!ReferenceEquals(_databases, value))
                {
                    _databases = value;
                    RaisePropertyChanged("Databases");
                }
            }
        }

        /// <summary>
        /// Backup types used as a filter in DoRun; items are written to XML as DbSqlBackupType, and
        /// an empty collection disables filtering.
        /// </summary>
        [XmlArray("BackupTypes")]
        [XmlArrayItem("BackupType", Type = typeof(DbSqlBackupType))]
        [XmlDataType(typeof(ObservableCollection<IDbBackupType>))]
        public ICollection<IDbBackupType> BackupTypes
        {
            get
            {
                if (_backupTypes == null)
                {
                    lock (_syncRoot)
                    {
                        if (_backupTypes == null)
                        {
                            _backupTypes = new ObservableCollection<IDbBackupType>();
                        }
                    }
                }

                return _backupTypes;
            }
            set
            {
                if (!ReferenceEquals(_backupTypes, value))
                {
                    _backupTypes = value;
                    RaisePropertyChanged("BackupTypes");
                }
            }
        }

        /// <summary>
        /// Global id of the destination configuration that the backups must have been written to;
        /// DoRun pairs it with local id 0.
        /// </summary>
        [XmlElement("DestitnationId")]
        public int DestinationGlobalId { get; set; }

        public int DestinationLocalId { get; set; }

        /// <summary>
        /// Id of the agent that receives the restore requests and is looked up in the configuration
        /// service.
        /// </summary>
        [XmlAttribute("AgentId")]
        public int AgentId { get; set; }

        /// <summary>
        /// Connection settings for the target server. If none are set, the getter creates one for a
        /// local SQL Server, and DoRun sends its serialized form with every request.
        /// </summary>
        [XmlElement("ConnectionInfo")]
        [XmlDataType(typeof(DatabaseConnectionInfo))]
        public IDatabaseConnectionInfo ConnectionInfo
        {
            get
            {
                if (_connectionInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_connectionInfo == null)
                        {
                            _connectionInfo = new DatabaseConnectionInfo(ServerType.LocalSqlServer);
                        }
                    }
                }

                return _connectionInfo;
            }
            set
            {
                if (!ReferenceEquals(_connectionInfo, value))
                {
                    _connectionInfo = value;
                    RaisePropertyChanged("ConnectionInfo");
                }
            }
        }

        /// <summary>
        /// Copied into every restore request; the constructors default it to true.
        /// </summary>
        [XmlAttribute("DisconnectApplications")]
        public bool DisconnectApplications { set; get; }

        /// <summary>
        /// Nullable id compared by value, so assigning the same id again raises no PropertyChanged.
        /// </summary>
        [XmlAttribute("JobCredentialsId")]
        public long? JobCredentialsId
        {
            get => _jobCredentialsId;
            set
            {
                if (_jobCredentialsId != value)
                {
                    _jobCredentialsId = value;
                    RaisePropertyChanged("JobCredentialsId");
                }
            }
        }

        /// <summary>
        /// Credentials whose domain, user name and password are copied into every restore request.
        /// If none are set, an empty JobCredentials is created lazily under the same lock.
        /// </summary>
        [XmlElement("JobCredentials")]
        public JobCredentials JobCredentials
        {
            get
            {
                if (_jobCredentials == null)
                {
                    lock (_syncRoot)
                    {
                        if (_jobCredentials == null)
                        {
                            _jobCredentials = new JobCredentials();
                        }
                    }
                }

                return _jobCredentials;
            }
            set
            {
                if (!ReferenceEquals(_jobCredentials, value))
                {
                    _jobCredentials = value;
                    RaisePropertyChanged("JobCredentials");
                }
            }
        }

        /// <summary>
        /// Fetches the class logger on each access, which is why DoRun and the wait helpers keep it
        /// in a local variable.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion


        #region Private Variables

        /// <summary>
        /// Volatile so that the unlocked first null check in the lazy getters sees an instance
        /// fully published by another thread.
        /// </summary>
        private volatile ICollection<DatabaseMoveInfo> _databases;
        private volatile ICollection<IDbBackupType> _backupTypes;
        private volatile IDatabaseConnectionInfo _connectionInfo;
        private long? _jobCredentialsId;
        private volatile JobCredentials _jobCredentials;

        /// <summary>
        /// Single lock shared by all lazy getters; it is created in the constructors before any
        /// property can be read.
        /// </summary>
        private readonly object _syncRoot;

        #endregion

    }

}
