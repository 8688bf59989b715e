/*
 * Gives each message kind a distinct short code, with related kinds grouped in ranges: jobs at
 * 1–4, destinations at 101–102, tests at 201–202, environment and update messages from 1001,
 * downloads at 1501–1503, and restores at 2001–2003. Service, logging, monitoring, agent and
 * credential messages run from 10001 up to 20004. Message classes such as CancelProcessDataInfo
 * store one of these codes in their MessageType property.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Defs
{
    using System;

    public static class MessageTypes
    {
        public const short SaveJob = 1;
        public const short DeleteJob = 2;
        public const short RunJob = 3;
        public const short CancelJob = 4;
        public const short SaveDestination = 101;
        public const short DeleteDestination = 102;
        public const short TestDestination = 201;
        public const short TestWorkingDirectory = 202;
        public const short RequestEnvironment = 1001;
        public const short CheckForUpdate = 1050;
        /// <summary>
        /// Obsolete codes stay declared with their values, and referencing them produces a compiler
        /// warning. No other constant here reuses those numbers.
        /// </summary>
        [Obsolete]
        public const short UpdateProfile = 1101;
        public const short UpdatePostedEventLogEntries = 1102;
        public const short UpdateFeatures = 1103;
        public const short DownloadBackupDatabase = 1501;
        public const short CancelDownloadBackupObject = 1502;
        public const short DownloadBackupFolder = 1503;
        public const short RestoreDatabase = 2001;
        public const short CancelRestoreObject = 2002;
        public const short RestoreFolder = 2003;
        public const short ServiceControl = 10001;
        [Obsolete]
        public const short ServiceStatus = 10002;
        public const short CancelProcess = 11001;
        public const short LogUpdate = 12001;
        [Obsolete]
        public const short ActiveMonitoring = 13001;
        [Obsolete]
        public const short DeactivateMonitoring = 13002;
        public const short RefreshDataBasesInfo = 13003;
        public const short ActivateLogging = 14001;
        public const short DeactiveLogging = 14002;
        public const short UploadLogs = 14003;
        public const short CleanupLog = 14004;
        public const short UploadRoutinesDataBase = 14005;
        public const short UploadEventLogs = 14006;
        public const short UploadContextDataBase = 14007;
        /// <summary>
        /// This code is declared ahead of 15001 and 15002, but constant order has no effect. 15003
        /// is the only code in the 15000 range that is not obsolete.
        /// </summary>
        public const short RunMonitoringFolder = 15003;
        [Obsolete]
        public const short ActivateMonitoringFolder = 15001;
        [Obsolete]
        public const short DeactivateMonitoringFolder = 15002;
        [Obsolete]
        public const short PlanChanged = 16001;
        [Obsolete]
        public const short ChangedConnectionMonitoring = 17001;
        [Obsolete]
        public const short AgentConfigurationChange = 18001;
        public const short AgentConfigurationChanged = 18002;
        public const short SetAgentName = 18003;
        public const short ConfigurationWindowsService = 19001;
        public const short AppScriptExec =  19002;
        /// <summary>
        /// The largest code, 20004, is well inside the 32767 limit of short; a value above that
        /// limit would not compile as a short constant.
        /// </summary>
        public const short GetJobCredentials = 20001;
        public const short SaveJobCredentials = 20002;
        public const short DeleteJobCredentials = 20003;
        public const short TestJobCredentials = 20004;
    }
}
