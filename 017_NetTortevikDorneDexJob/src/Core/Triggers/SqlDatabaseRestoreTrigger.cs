/*
 * Restores databases on a SQL Server agent after the job's backups finish, driven by configuration
 * that is serialized to XML. DoRun matches each configured database against the run report's
 * successful database backups, checks the agent connection, resolves the destination and optional
 * before/after scripts, then sends one restore request message per database to the agent. When
 * waiting is enabled, it polls first for the agent's reply message and then for the restore status
 * through WaitForMessageResponse and WaitForRestoreCompleted. Each loop sleeps between checks and
 * stops on job close or timeout. The configuration properties lazily create their values under one
 * shared lock and raise change notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.JobScripting;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Messages.Data.Backup;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using Tortevik.SqlServerMeta;
using LocalChannels = Net.Tortevik.DorneDex.Log.Communication.LocalChannels;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    using ServerType = global::Tortevik.SqlServerMeta.ServerType;

    /// <summary>
    /// Job trigger whose configuration (databases, backup types, destination, agent, connection and
    /// scripts) DoRun reads each time it runs.
    /// </summary>
    public class SqlDatabaseRestoreTrigger : SqlJobTriggerBase
    {
        public SqlDatabaseRestoreTrigger(IJobInfo jobInfo)
          :
            base(jobInfo)
        {
        }

        #region Поля

        /// <summary>
        /// Backing fields for lazily created configuration values; volatile because the getters
        /// read them outside the lock before deciding to lock.
        /// </summary>
        private volatile ICollection<DatabaseMoveInfo> _databases;
        private volatile ICollection<IDbBackupType> _backupTypes;
        private long _jobCredentialsId;
        private volatile IJobScripts _scripts;
        /// <summary>
        /// Null means the value was never set; DisconnectApplications then reports true.
        /// </summary>
        private bool? _disconnectApplications;
        /// <summary>
        /// One lock shared by every lazy getter in this class.
        /// </summary>
        private readonly object _syncRoot = new object();

        #endregion

        /// <summary>
        /// Databases are handled one at a time. A failure on one database is logged and the loop
        /// moves on. Only job cancellation, a cancelled per-database timeout, or an error before the loop, ends the
        /// whole run.
        /// </summary>
        protected override void DoRun(IJob job, IJobRunInfo jobRunInfo, IJobRunReport jobRunReport)
        {
            Log.Debug("{0}. Begin. JobRunInfo: \"{1}\"; JobRunReport: \"{2}\".", nameof(DoRun), jobRunInfo, jobRunReport);
            try
            {
                // проведенные бакапы в указанном списке
                var backupTypes = BackupTypes;
                // Built from the configured global id with a zero first part; matched with Equals
                // against backup records and job destinations below.
                var destinationId = new DestinationId(0, DestinationGlobalId);
                // For each configured database, takes the first successful backup result of a
                // database type with the same original name, then the first backup object of the
                // same name for this destination. When BackupTypes is empty, any type passes;
                // otherwise the object type must be listed. Databases without a matching result
                // are dropped, but a missing backup object is kept as null and reported in the
                // loop. Example: configured A and B, only A backed up successfully → one entry for
                // A.
                var bos = Databases
                    .Select(p => new
                    {
                        Database = p,
                        BackupObjectResult = jobRunReport.BackupObjectResults
                            .Where(bor => bor.OriginalObjectName == p.SourceDatabase)
                            .Where(bor => BackupDataDefs.IsDatabase(bor.ObjectType))
                            .Where(bor => bor.IsSuccess)
                            .Where(bor => !backupTypes.Any() || backupTypes.Any(bt => bt.ObjectType == bor.ObjectType))
                            .FirstOrDefault(),
                        BackupObject = jobRunReport.BackupObjects
                            .Where(bo => bo.Record.OriginalObjectName == p.SourceDatabase)
                            .Where(bo => BackupDataDefs.IsDatabase(bo.Record.ObjectType))
                            .Where(bo => destinationId.Equals(bo.Record.DestinationId))
                            .Where(bo => !backupTypes.Any() || backupTypes.Any(bt => bt.ObjectType == bo.Record.ObjectType))
                            .FirstOrDefault()
                    }).Where(p => p.BackupObjectResult != null)
                    .ToArray();
                // When no configured database has a matching successful backup, no request is sent
                // and the run only writes a debug line.
                if (bos.Any())
                {
                    jobRunInfo.Logger.LogDebug("Job_RestoreDatabasesByTrigger");
                    // An unset Timeout becomes one day; it only bounds a database's run when
                    // waitForComplete is true.
                    var timeout = Timeout ?? GetDefaultTimeout();
                    var waitForComplete = WaitForComplete;
                    var agentId = AgentId;
                    var connectionId = JobCredentialsId;

                    Log.Debug("{0}. AgentId: \"{1}\"; ConnectionId: \"{2}\"; DestinationGlobalId: \"{3}\"" + "; Timeout: \"{4}\"; WaitForComplete: \"{5}\".",
                        nameof(DoRun), agentId, connectionId, destinationId.GlobalId, timeout, waitForComplete);

                    // Looks up the agent and SQL connection behind the configured credentials id;
                    // its agent, not the configured AgentId, receives the requests.
                    var agentConnectionInfo = Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory().UsingF(
                        f => f.GetAgentConnectionShortInfo(connectionId));
                    // Any failure here, or a missing destination below, throws before the loop, so
                    // no database is restored.
                    if (!ValidateAgentConnection(agentConnectionInfo, out var exception))
                        throw exception;
                    // Only a warning: the run continues and the message still goes to the
                    // connection's agent.
                    if (agentConnectionInfo.AgentId != agentId)
                        Log.Warn("{0}. The agent id \"{1}\" specified in the settings differs from the agent id \"{2}\" to which the connection to the DBMS belongs.",
                            nameof(DoRun), agentId, agentConnectionInfo.AgentId);

                    var destination = job.JobInfo.Destinations.Where(p => destinationId.Equals(p.Configuration.Id)).FirstOrDefault()
                        ?? throw new InvalidOperationException(Strings.Job_TriggerRestoreNullDestinationError);
                    string destinationType;
                    // The destination object is created only to read its display name for the log,
                    // and is disposed at once.
                    using (var destinationObj = destination.Configuration.CreateDestination())
                        destinationType = destinationObj.Name;
                    jobRunInfo.Logger.LogInfo("Job_RestoreDatabasesByTrigger3", "Computer", agentConnectionInfo.AgentName,
                        "DestinationType", destinationType, "DestinationConfiguration", destination.Configuration.Name);

                    var destinationInfo = destination.Configuration.ToDataInfo(true).ToWebDataInfo();
                    // Supplies the AgentKey stamped on every outgoing restore message.
                    var agentInfo = Net.Tortevik.DorneDex.Defs.Communication.LocalChannels.CreateConfigurationServiceFactory().UsingF(
                        x => x.GetAgentIdentificator());

                    RestoreDataInfo.CustomScripts scripts = null;
                    // Enabled set to null counts as enabled. Script entries with empty commands
                    // are dropped, and a list that ends up empty becomes null. The same scripts
                    // object goes into every database's request.
                    if ((Scripts.Enabled ?? true) && Scripts.HasScripts)
                    {
                        scripts = new RestoreDataInfo.CustomScripts
                        {
                            ScriptsBefore = Scripts.ScriptsBefore
                                .Where(p => !p.CommandScript.IsEmpty())
                                .Select(p => new RestoreDataInfo.CustomScript
                                {
                                    StopOnFailed = p.StopOnFailed,
                                    Timeout = p.Timeout,
                                    ScriptType = (RestoreDataInfo.CustomScriptTypeEnum)p.CommandScript.ScriptType,
                                    Text = p.CommandScript.Text.ToList()
                                }).ToList(),
                            ScriptsAfter = Scripts.ScriptsAfter
                                .Where(p => !p.CommandScript.IsEmpty())
                                .Select(p => new RestoreDataInfo.CustomScript
                                {
                                    StopOnFailed = p.StopOnFailed,
                                    Timeout = p.Timeout,
                                    ScriptType = (RestoreDataInfo.CustomScriptTypeEnum)p.CommandScript.ScriptType,
                                    Text = p.CommandScript.Text.ToList()
                                }).ToList()
                        };

                        if (!scripts.ScriptsBefore.Any())
                            scripts.ScriptsBefore = null;
                        if (!scripts.ScriptsAfter.Any())
                            scripts.ScriptsAfter = null;
                    }

                    foreach (var bo in bos)
                    {
                        // A per-database token source exists only when waiting; otherwise the
                        // token is None and can never fire. Each database gets its own full
                        // timeout, starting when its iteration begins.
                        using (var cts = waitForComplete ? new CancellationTokenSource(timeout) : null)
                        {
                            var cancellationToken = cts?.Token ?? CancellationToken.None;
                            var database = bo.Database;
                            try
                            {
                                var backupObject = bo.BackupObject;
                                Log.Debug("{0}. Start restore. SourceDatabase: \"{1}\"; DestinationDatabase: \"{2}\".",
                                    nameof(DoRun), database.SourceDatabase, database.DestinationDatabase);

                                jobRunInfo.Logger.LogInfo("Job_RestoreDatabaseByTrigger3", "Computer", agentConnectionInfo.AgentName,
                                    "SourceDatabase", database.SourceDatabase, "DestinationDatabase", database.DestinationDatabase);

                                // A successful backup result without a backup object for this
                                // destination is logged as an error and skipped; the remaining
                                // databases still run.
                                if (backupObject == null)
                                {
                                    jobRunInfo.Logger.LogErrorEx("Job_RestoreDatabaseByTriggerBackupNotFoundd5",
                                        "Computer", agentConnectionInfo.AgentName,
                                        "SourceDatabase", database.SourceDatabase,
                                        "DestinationDatabase", database.DestinationDatabase,
                                        "DestinationType", destinationType,
                                        "DestinationConfiguration", destination.Configuration.Name);
                                    continue;
                                }
                                // A backup object whose record is not successful is also logged
                                // and skipped.
                                if (!backupObject.Record.IsSuccess)
                                {
                                    jobRunInfo.Logger.LogErrorEx("Job_RestoreDatabaseByTriggerBackupFailed5",
                                        "Computer", agentConnectionInfo.AgentName,
                                        "SourceDatabase", database.SourceDatabase,
                                        "DestinationDatabase", database.DestinationDatabase,
                                        "DestinationType", destinationType,
                                        "DestinationConfiguration", destination.Configuration.Name);
                                    continue;
                                }

                                // When the id is missing, it is loaded from the trace service and
                                // written back onto the backup object. A null reply, or a reply
                                // without an id, throws, and the catch below logs that as this
                                // database's failure.
                                if (!backupObject.BackupObjectId.HasValue)
                                {
                                    Log.Debug("{0}. Loading backup object info." +
                                        " LocalBackupId: \"{1}\"; DestinationId: \"{2}\"; ObjectType: \"{3}\"; ObjectName: \"{4}\"; OriginalObjectName: \"{5}\".",
                                        nameof(DoRun), backupObject.LocalBackupId, backupObject.Record.DestinationId,
                                        backupObject.Record.ObjectType, backupObject.Record.ObjectName,
                                        backupObject.Record.OriginalObjectName);
                                    var bo2 = LocalChannels.CreateJobTraceChannelFactory().UsingF(
                                        x => x.LoadBackupObjectInfo(backupObject.LocalBackupId, backupObject.Record.DestinationId,
                                            backupObject.Record.ObjectType, backupObject.Record.OriginalObjectName));
                                    if (!bo2?.BackupObjectId.HasValue ?? true)
                                        throw new InvalidOperationException("\"" + backupObject.Record.OriginalObjectName + "\" \""
                                            + backupObject.Record.ObjectType.GetName() + "\" restore failed. Object backup id not found.");
                                    backupObject.BackupObjectId = bo2.BackupObjectId;
                                    Log.Debug("{0}. Received backup object id: \"{1}\".", nameof(DoRun), backupObject.BackupObjectId);
                                }
                                else
                                {
                                    Log.Debug("{0}. Backup object id already specified: \"{1}\".", nameof(DoRun), backupObject.BackupObjectId);
                                }

                                // ObjectName is the destination database name, so the restore can
                                // rename the database; the connection id comes from the looked-up
                                // connection info.
                                var ri = new RestoreDataInfo
                                {
                                    ObjectName = database.DestinationDatabase,
                                    ArchivesPassword = job.JobInfo.CompressionInfo.Password,
                                    DestinationInfo = destinationInfo,
                                    JobCredentialsId = agentConnectionInfo.ConnectionId,
                                    BackupObjectId = backupObject.BackupObjectId.Value,
                                    Scripts = scripts,
                                };

                                // File move settings are sent only for a local SQL Server
                                // connection with settings configured, and VerifyOnly is always
                                // false.
                                if (agentConnectionInfo.ServerType == ServerType.LocalSqlServer && database.LocalSqlServerSettings != null)
                                {
                                    ri.LocalSqlServerSettings = new RestoreDataInfo.LocalSqlServerDatabaseMoveSettings
                                    {
                                        CheckAfterRestore = database.LocalSqlServerSettings.CheckAfterRestore,
                                        VerifyOnly = false,
                                        Files = database.LocalSqlServerSettings.Files
                                            .Select(p => new RestoreDataInfo.LocalSqlServerDatabaseMoveFileSettings
                                            {
                                                Name = p.Name,
                                                Type = p.Type,
                                                Path = p.Path
                                            }).ToList()
                                    };
                                }

                                // IsToServer false marks the outbound request to the agent; the
                                // reply is recognised by IsToServer being true. The request stays
                                // valid for seven minutes from now.
                                var message = new DataMessage
                                {
                                    AgentKey = agentInfo.AgentKey,
                                    ReceiverId = agentConnectionInfo.AgentId,
                                    IsToServer = false,
                                    IsResponseExpected = true,
                                    MessageType = ri.MessageType,
                                    CreatedDateUtc = DateTime.UtcNow,
                                    RequestValidUntil = DateTime.UtcNow.Add(RequestValidInterval),
                                    Data = ri.ToString()
                                };
                                Log.Debug("{0}. Sending message to target agent.", nameof(DoRun));
                                var messageRef = LocalChannels.CreateClientTraceChannelFactory().UsingF(
                                    f => f.SendMessage(message));
                                Log.Debug("{0}. MessageId \"{1}\".", nameof(DoRun), messageRef.MessageId);

                                // Without waiting, the loop moves to the next database right after
                                // sending, and the restore outcome is never checked.
                                if (waitForComplete)
                                {
                                    // Reply polling gives up at RequestValidUntil plus five
                                    // minutes, or earlier if the per-database token fires.
                                    // Example: a message sent at 10:00 is valid until 10:07, and
                                    // waiting stops after 10:12.
                                    var requestOverdueTime = message.RequestValidUntil.Value + RestoreWaitingInterval;
                                    var dataActionResult = DataActionResult.CreateInstance(
                                        WaitForMessageResponse(jobRunInfo, messageRef, () => !cancellationToken.IsCancellationRequested && DateTime.UtcNow <= requestOverdueTime).Data);
                                    if (dataActionResult.IsSuccess)
                                    {
                                        Log.Debug("{0}. Message to restore successfully sent. AgentId: \"{1}\"; JobCredentialsId: \"{2}\"; ObjectName: \"{3}\".",
                                            nameof(DoRun), message.ReceiverId, ri.JobCredentialsId, ri.ObjectName);

                                        // Starts five minutes out and is pushed forward each time
                                        // a status arrives, so it measures the time since the last
                                        // non-null status.
                                        var expires = DateTime.UtcNow.Add(RestoreWaitingInterval);
                                        // The predicate keeps polling while the token is alive and
                                        // the status is fresh: a finished status ends the loop. An
                                        // unfinished status passes only if the agent's
                                        // LastRequestAge is at most 300 seconds. A null status is
                                        // tolerated until five minutes after the last non-null
                                        // one.
                                        var restoreInfo = WaitForRestoreCompleted(jobRunInfo, messageRef, info =>
                                        {
                                            if (cancellationToken.IsCancellationRequested)
                                                return false;

                                            if (info != null && info.Status.IsFinished())
                                                return true;

                                            if (info != null)
                                            {
                                                expires = DateTime.UtcNow.Add(RestoreWaitingInterval);
                                                return (info.LastRequestAge <= RestoreWaitingInterval.TotalSeconds);
                                            }

                                            return (expires > DateTime.UtcNow);
                                        }) ?? throw new InvalidOperationException("Restore info is null.");

                                        // Only Failed and InternalError throw; any other finished
                                        // status counts as success.
                                        if (restoreInfo.Status == RestoreStatus.Failed || restoreInfo.Status == RestoreStatus.InternalError)
                                            throw new InvalidOperationException(string.IsNullOrEmpty(restoreInfo.Message)
                                                ? Strings.Job_UnknownRestoreError : restoreInfo.Message);
                                    }
                                    else
                                    {
                                        // The agent's own exception is preferred, then its
                                        // message, and only then the generic unknown-error text.
                                        if (dataActionResult.Error != null)
                                            throw dataActionResult.Error;
                                        if (!string.IsNullOrEmpty(dataActionResult.Message))
                                            throw new InvalidOperationException(dataActionResult.Message);
                                        throw new InvalidOperationException(Strings.Job_UnknownRestoreError);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Job cancellation, or a cancelled per-database timeout, is rethrown
                                // and ends the whole run. Any other error, including the 12-minute
                                // reply timeout, is only logged, and the loop continues.
                                if (ex is JobCancelledException)
                                    throw;
                                // The wait helpers throw TimeoutException when the predicate turns
                                // false. A fired token replaces that exception with the
                                // cancelled-restore TimeoutException, which leaves the loop
                                // through the outer catch.
                                if (cancellationToken.IsCancellationRequested)
                                    throw new TimeoutException(Strings.Job_RestoreCancelledError);
                                jobRunInfo.Logger.LogErrorEx("Job_RestoreDatabaseByTriggerFailed8", "Computer", agentConnectionInfo.AgentName,
                                    "SourceDatabase", database.SourceDatabase,
                                    "DestinationDatabase", database.DestinationDatabase,
                                    "DestinationType", destinationType,
                                    "DestinationConfiguration", destination.Configuration.Name,
                                    "SqlServerType", agentConnectionInfo.ServerType.GetName(),
                                    "SqlServerName", agentConnectionInfo.ConnectionName,
                                    "Error", ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    Log.Debug("{0}. No databases found for this restore.", nameof(DoRun));
                }
            }
            catch (Exception ex)
            {
                // Errors that escape the loop or come before it are logged here and rethrown to
                // the caller.
                Log.Error(ex, nameof(DoRun));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(DoRun));
        }

        /// <summary>
        /// Checks in order (null, inactive, deleted agent, deleted connection) and reports only the
        /// first failure found; the caller throws the returned exception.
        /// </summary>
        private static bool ValidateAgentConnection(AgentConnectionShortInfo agentConnectionInfo, out Exception exception)
        {
            if (agentConnectionInfo == null)
                exception = new ArgumentNullException(nameof(agentConnectionInfo));
            else if (!agentConnectionInfo.AgentIsActive)
                exception = new InvalidOperationException(string.Format(Strings.Job_AgentIsNotActiveError1, agentConnectionInfo.AgentName));
            else if (agentConnectionInfo.AgentIsDeleted)
                exception = new InvalidOperationException(string.Format(Strings.Job_AgentDeletedError1, agentConnectionInfo.AgentName));
            else if (agentConnectionInfo.ConnectionIsDeleted)
                exception = new InvalidOperationException(string.Format(Strings.Job_JobCredentialsDeletedError1, agentConnectionInfo.ConnectionName));
            else
                exception = null;
            return exception == null;
        }

        /// <summary>
        /// Polls the client trace service on one channel until the agent's reply to the message
        /// appears, and returns it. checkTimeout is evaluated after each sleep and before each
        /// fetch.
        /// </summary>
        private static DataMessage WaitForMessageResponse(IJobRunInfo jobRunInfo, DataMessageRef messageRef, Func<bool> checkTimeout)
        {
            Log.Debug("{0}. Begin. JobRunInfo: \"{1}\"; MessageRef: \"{2}\".", nameof(WaitForMessageResponse), jobRunInfo, messageRef);
            var result = LocalChannels.CreateClientTraceChannelFactory().UsingF(f =>
            {
                DataMessage msg;
                do
                {
                    // Job closure is checked at the top of every pass, so a close is noticed
                    // within one sleep interval.
                    if (jobRunInfo.ProcessCloseCode != null)
                    {
                        Log.Error("{0}. The job process has cancelled.", nameof(WaitForMessageResponse));
                        throw new JobCancelledException(jobRunInfo.ProcessCloseCode.Value);
                    }

                    // The 7.5 second sleep comes before the first fetch, so even an immediate
                    // reply is read only after one interval.
                    Thread.Sleep(RestoreStatusCheckInterval);

                    if (!checkTimeout())
                    {
                        Log.Error("{0}. The message check process has timed out.", nameof(WaitForMessageResponse));
                        throw new TimeoutException(Strings.Job_RestoreTimedOutError);
                    }

                    msg = f.GetMessage(messageRef);
                }
                while (msg == null || !msg.IsToServer);
                return msg;
            });
            Log.Debug("{0}. Return: \"{1}\".", nameof(WaitForMessageResponse), result);
            return result;
        }

        /// <summary>
        /// Polls the restore trace service until the restore tied to the message reaches a finished
        /// status. Unlike WaitForMessageResponse, it fetches before calling checkTimeout, so the
        /// predicate sees the newest status, including null.
        /// </summary>
        private static RestoreInfo WaitForRestoreCompleted(IJobRunInfo jobRunInfo, DataMessageRef messageRef, Func<RestoreInfo, bool> checkTimeout)
        {
            Log.Debug("{0}. Begin. MessageRef: \"{1}\".", nameof(WaitForRestoreCompleted), messageRef);
            var result = LocalChannels.CreateRestoreTraceChannelFactory().UsingF(f =>
            {
                RestoreInfo ri;
                do
                {
                    if (jobRunInfo.ProcessCloseCode != null)
                    {
                        Log.Error("{0}. The job process has cancelled.", nameof(WaitForRestoreCompleted));
                        throw new JobCancelledException(jobRunInfo.ProcessCloseCode.Value);
                    }

                    Thread.Sleep(RestoreStatusCheckInterval);

                    ri = f.GetInfoByMessage(messageRef);

                    if (!checkTimeout(ri))
                    {
                        Log.Error("{0}. The restore check process has timed out.", nameof(WaitForRestoreCompleted));
                        throw new TimeoutException(Strings.Job_RestoreTimedOutError);
                    }
                }
                while (ri == null || !ri.Status.IsFinished());
                return ri;
            });
            Log.Debug("{0}. Return: \"{1}\".", nameof(WaitForRestoreCompleted), result);
            return result;
        }

        #region Конфигурация
        /// <summary>
        /// Список перемещаемых баз данных. Базы могут изменить имя.
        /// </summary>
        [XmlArray("Databases")]
        [XmlDataType(typeof(List<DatabaseMoveInfo>))]
        [XmlArrayItem("Database", Type = typeof(DatabaseMoveInfo))]
        public ICollection<DatabaseMoveInfo> Databases
        {
            // Double-checked lazy creation: the list is built once under the lock, even if several
            // threads read at the same time.
            get
            {
                if (_databases == null)
                    lock (_syncRoot)
                        if (_databases == null)
                            _databases = new List<DatabaseMoveInfo>();
                return _databases;
            }
            set
            {
                // Compares by reference, so assigning the same collection raises no notification.
                // Assigning null is allowed; the next read then creates a fresh empty list.
                if (!ReferenceEquals(_databases, value))
                {
                    _databases = value;
                    RaisePropertyChanged(nameof(Databases));
                }
            }
        }

        /// <summary>
        /// Backup types that restrict which database backups DoRun accepts; empty means any
        /// database backup type.
        /// </summary>
        [XmlArray("BackupTypes")]
        [XmlDataType(typeof(List<IDbBackupType>))]
        [XmlArrayItem("BackupType", Type = typeof(Business.Common.Job.DbSqlBackupType))]
        public ICollection<IDbBackupType> BackupTypes
        {
            get
            {
                if (_backupTypes == null)
                    lock (_syncRoot)
                        if (_backupTypes == null)
                            _backupTypes = new List<IDbBackupType>();
                return _backupTypes;
            }
            set
            {
                if (!ReferenceEquals(_backupTypes, value))
                {
                    _backupTypes = value;
                    RaisePropertyChanged(nameof(BackupTypes));
                }
            }
        }

        /// <summary>
        /// Идентификатор конфигурации хранилища
        /// </summary>
        [XmlElement("DestitnationId")]
        public int DestinationGlobalId { get; set; }

        /// <summary>
        /// Идентификатор агента, на котором необходимо выполнить восстановление.
        /// </summary>
        [XmlAttribute("AgentId")]
        public int AgentId { get; set; }

        /// <summary>
        /// Идентификатор подключения агента к серверу БД.
        /// </summary>
        [XmlAttribute("JobCredentialsId")]
        public long JobCredentialsId
        {
            get => _jobCredentialsId;
            set
            {
                // Raises the change notification only when the value actually changes.
                if (_jobCredentialsId != value)
                {
                    _jobCredentialsId = value;
                    RaisePropertyChanged(nameof(JobCredentialsId));
                }
            }
        }

        /// <summary>
        /// Marked obsolete as an error, so code that names this property fails to compile, while
        /// XML serialization can still set it. An unset value reads as true.
        /// </summary>
        [XmlAttribute("DisconnectApplications")]
        [XmlDefaultValue(true)]
        [Obsolete("Always true", true)]
        public bool DisconnectApplications
        {
            get => _disconnectApplications ?? true;
            set
            {
#pragma warning disable CS0618
                // Compares the nullable field with the new value, so the first explicit assignment
                // of true still counts as a change and notifies.
                if (_disconnectApplications != value)
                {
                    _disconnectApplications = value;
                    RaisePropertyChanged(nameof(DisconnectApplications));
                }
#pragma warning restore CS0618
            }
        }

        [XmlElement("Scripts")]
        [XmlDataType(typeof(JobScripts))]
        public IJobScripts Scripts
        {
            get
            {
                if (_scripts == null)
                    lock (_syncRoot)
                        if (_scripts == null)
                            _scripts = new JobScripts();
                return _scripts;
            }
            set
            {
                if (!ReferenceEquals(_scripts, value))
                {
                    _scripts = value;
                    RaisePropertyChanged(nameof(Scripts));
                }
            }
        }
        #endregion

        /// <summary>
        /// Resolves the class logger on each access instead of caching it in a field.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
        /// <summary>
        /// How long an outbound restore request stays valid; it is also the start of the reply
        /// deadline.
        /// </summary>
        private static readonly TimeSpan RequestValidInterval = TimeSpan.FromMinutes(7);
        /// <summary>
        /// Used twice: as the extra time allowed for a reply after the request expires, and as the
        /// limit on how stale restore status may become.
        /// </summary>
        private static readonly TimeSpan RestoreWaitingInterval = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Sleep between polls, in milliseconds: 7.5 seconds.
        /// </summary>
        private const int RestoreStatusCheckInterval = 7500;

        /// <summary>
        /// Default per-database wait when no Timeout is configured.
        /// </summary>
        private static TimeSpan GetDefaultTimeout()
        {
            return TimeSpan.FromDays(1);
        }
    }
}
