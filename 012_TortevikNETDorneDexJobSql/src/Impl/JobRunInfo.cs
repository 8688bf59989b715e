using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.Core;
using System;
using System.Collections.Generic;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    /// <summary>
    /// Реализация состояния выполнения задачи.
    /// </summary>
    public class JobRunInfo : IJobRunInfo
    {
        /// <summary>
        /// Starts a run with no close code, so ProcessCloseCode is null until Cancel is called.
        /// RunStatus, LocalBackupId and TempFolder keep their defaults until set later.
        /// </summary>
        public JobRunInfo(RunMode runMode, IDbBackupType backupType, IEnumerable<String> specifiedDatabases, Boolean specifiedDatabasesOnly, Boolean isSendLogs, Int64? messageId, String prinoraKey)
        {
            RunMode = runMode;
            BackupType = backupType;
            // Each run gets its own new Logger, and Cancel writes to it, so Logger is never null.
            Logger = new Logger();
            IsSendLogs = isSendLogs;
            MessageId = messageId;
            PrinoraKey = prinoraKey;
            ProcessCloseCode = null;
            SpecifiedDatabases = specifiedDatabases;
            SpecifiedDatabasesOnly = specifiedDatabasesOnly;
            // This assigns the property to itself, so IsSendWebLog stays false unless a caller
            // sets it after construction.
            IsSendWebLog = IsSendWebLog;
        }
        /// <summary>
        /// Возвращает режим выполнения задачи.
        /// </summary>
        public RunMode RunMode
        {
            get;
        }
        /// <summary>
        /// Возвращает или задает состояние выполнения задачи.
        /// </summary>
        public JobRunStatus RunStatus
        {
            get;
            set;
        }
        /// <summary>
        /// Возвращает или задает идентификатор результата резервного копирования в локальной базе данных.
        /// </summary>
        public Int64? LocalBackupId
        {
            get;
            set;
        }
        /// <summary>
        /// Возвращает или задает тип резервного копирования.
        /// </summary>
        public IDbBackupType BackupType
        {
            get;
            set;
        }
        /// <summary>
        /// Возвращает объект для ведения журнала событий.
        /// </summary>
        public ILogger Logger
        {
            get;
        }
        /// <summary>
        /// Возвращает значение показывающее, что необходимо отправлять информацию о ходе выполнения задания на сервер.
        /// </summary>
        public Boolean IsSendLogs
        {
            get;
        }
        /// <summary>
        /// Возвращает идентификатор задания для отправки протокола выполнения.
        /// </summary>
        public Int64? MessageId
        {
            get;
        }
        /// <summary>
        /// Прерывает выполнение задания с указанным кодом.
        /// </summary>
        /// <param name="code">Код, с которым прерывается выполнение.</param>
        public void Cancel(ProcessCloseCode code)
        {
            ProcessCloseCode = code;
            Logger.CancelJob(code);
            RaiseOnCancelled();
        }
        /// <summary>
        /// Возвращает код с которым закрылась задача. Значение <value>null</value> показывает, что задача завершилась без ошибок
        /// или происходит выполнение.
        /// </summary>
        public ProcessCloseCode? ProcessCloseCode
        {
            get;
            private set;
        }
        /// <summary>
        /// Событие происходит когда процесс прерывается извне.
        /// </summary>
        public event EventHandler<EventArgs> OnCancelled;
        /// <summary>
        /// Вызывает событие <see cref="OnCancelled"/>.
        /// </summary>
        protected void RaiseOnCancelled()
        {
            // Handlers are optional. With none subscribed, cancelling only records the code and
            // logs it.
            if (OnCancelled != null)
                OnCancelled(this, EventArgs.Empty);
        }
        /// <summary>
        /// Базы данных, которые требуется выполнить бэкап.
        /// </summary>
        public IEnumerable<String> SpecifiedDatabases
        {
            get;
        }
        /// <summary>
        /// Показывает, что необходимо сделать бэкап только для указанных баз данных.
        /// </summary>
        public Boolean SpecifiedDatabasesOnly
        {
            get;
        }
        /// <summary>
        /// Принудительная временная папка.
        /// </summary>
        public String TempFolder
        {
            get;
            set;
        }
        /// <summary>
        /// Ключ для декодирования батника.
        /// </summary>
        public String PrinoraKey { get; }
        /// <summary>
        /// Отправлять ли журнал выполнения задачи на WEB сервер.
        /// </summary>
        public Boolean IsSendWebLog { get; set; }
    }
}
