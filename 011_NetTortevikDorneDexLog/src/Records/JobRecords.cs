/*
 * Holds the record type names and parameter keys for job, restore, email, script and log-shipping
 * records as string constants, with no logic. Most record types use a "Job_" prefix, but a few use
 * "PRINORA_", "DorneDex_", "Db_" or "Dst_". The keys in the Parameters region name the values
 * attached to a record. Several keys share a string with each other or with DorneDexRecords and
 * SqlRecords, so constants with different names can address the same parameter. Because every
 * member is const, C# copies each value into the calling code when it is compiled, so changing a
 * string reaches a caller only after that caller is rebuilt.
 */
namespace Net.Tortevik.DorneDex.Log.Records
{

    public static class JobRecords
    {
        /// <summary>
        /// This constant and the next three use the "PRINORA_" prefix rather than "Job_". Each
        /// plain send type is followed by a constant whose value adds "Error".
        /// </summary>
        public const string ActionTypeSendToWebLog = "PRINORA_SendToWebLog";

        public const string ActionTypeSendToWebLogError = "PRINORA_SendToWebLogError";

        public const string ActionTypePrinoraSendEmail = "PRINORA_SendEmail";

        public const string ActionTypePrinoraSendEmailError = "PRINORA_SendEmailError";

        /// <summary>
        /// These two send-email types carry the "DorneDex_" prefix even though they live in this
        /// class and not in DorneDexRecords. Look here, not there, when searching for them.
        /// </summary>
        public const string ActionTypeDorneDexSendEmail = "DorneDex_SendEmail";

        public const string ActionTypeDorneDexSendEmailError = "DorneDex_SendEmailError";

        /// <summary>
        /// The start record comes in many forms: Start2 to Start5, ScheduledStart3/4/5, CliStart5,
        /// MaintenanceStart4, MaintenanceCliStart4 and ScheduledMaintenanceStart4. Each is a
        /// distinct string, so an equality match on one never matches another.
        /// </summary>
        public const string ActionTypeJobStart2 = "Job_Start2";
        public const string ActionTypeJobStart3 = "Job_Start3";
		public const string ActionTypeJobStart4 = "Job_Start4";

		public const string ActionTypeJobStart5 = "Job_Start5";

        public const string ActionTypeJobScheduledStart3 = "Job_ScheduledStart3";
		public const string ActionTypeJobScheduledStart4 = "Job_ScheduledStart4";

        public const string ActionTypeJobCliStart5 = "Job_CliStart5";
		public const string ActionTypeMaintenanceJobCliStart4 = "Job_MaintenanceCliStart4";

		public const string ActionTypeJobScheduledStart5 = "Job_ScheduledStart5";

        public const string ActionTypeMaintenanceJobStart4 = "Job_MaintenanceStart4";
		/// <summary>
		/// The value puts Scheduled before Maintenance ("Job_ScheduledMaintenanceStart4"), while
		/// the constant name puts Maintenance first.
		/// </summary>
		public const string ActionTypeMaintenanceJobScheduledStart4 = "Job_ScheduledMaintenanceStart4";

        public const string ActionTypeBackupTypeChanged3 = "Job_BackupTypeChanged3";

        public const string ActionTypeConnectingToSqlServer3 = "Job_ConnectingToSqlServer3";

        public const string ActionTypeConnectingToSqlServer4 = "Job_ConnectingToSqlServer4";

        public const string ActionTypeConnectingToDbms2 = "Job_ConnectingToDbms2";

        public const string ActionTypeConnectedToDbms1 = "Job_ConnectedToDbms1";

        public const string ActionTypeBackupDatabaseByTools = "Job_BackupDatabaseByTools";

        public const string ActionTypeTrialExpired = "Job_TrialExpired";

        public const string ActionTypeSubscriptionExpiredingWarning = "Job_SubscriptionExpiredingWarning";

        public const string ActionTypeSubscriptionExpiredingTodayWarning = "Job_SubscriptionExpiredingTodayWarning";
        /// <summary>
        /// This constant and the next drop the "Type" part that neighbouring constant names carry.
        /// Their values still start with "Job_".
        /// </summary>
        public const string ActionSubscriptionExpiredBefore7Warning = "Job_SubscriptionExpiredBefore7Warning";
        public const string ActionSubscriptionExpiredAfter7Warning = "Job_SubscriptionExpiredAfter7Warning";

        public const string ActionTypeTrialExpiredToday = "Job_TrialExpiredToday";

        public const string ActionTypеSubsciptionFeature = "Job_SubscriptionFeature";

        public const string ActionTypеForcedUpdate = "Job_ForcedUpdate";

        public const string ActionTypeJobStartError2 = "Job_StartError2";

        public const string ActionTypeJobFinishedSuccessfully1 = "Job_FinishedSuccessfully1";

        public const string ActionTypeJobFinishedWithErrors1 = "Job_FinishedWithErrors1";
        public const string ActionTypeJobFinishedWithErrors2 = "Job_FinishedWithErrors2";

        /// <summary>
        /// Obsolete with its error flag set to false, so any use raises a compiler warning rather
        /// than an error and existing callers still build. The message points to
        /// ActionTypeJobWorkingFolders2.
        /// </summary>
        [System.Obsolete("Since 1.0.21: Use ActionTypeJobWorkingFolders2 message", false)]
        public const string ActionTypeSelectTempFolder1 = "Job_SelectTempFolder1";

        /// <summary>
        /// The values "Job_JobWorkingFolders2" and "Job_JobWorkingFolder2" differ by one letter and
        /// are separate record types.
        /// </summary>
        public const string ActionTypeJobWorkingFolders2 = "Job_JobWorkingFolders2";
        public const string ActionTypeJobWorkingFolder2 = "Job_JobWorkingFolder2";

        public const string ActionTypeJobWorkingFolders4 = "Job_JobWorkingFolders4";

        public const string ActionTypeBackupDatabases0 = "Job_BackupDatabases0";
        public const string ActionTypeBackupDatabases2 = "Job_BackupDatabases2";

        public const string ActionTypeBackupFolders0 = "Job_BackupFolders0";

        public const string ActionTypeBackupDatabaseComplete2 = "Job_BackupDatabaseComplete2";
        public const string ActionTypeBackupDatabaseComplete3 = "Job_BackupDatabaseComplete3";

        public const string ActionTypeCompressDatabaseBackup2 = "Job_CompressDatabaseBackup2";

        public const string ActionTypeCompressDatabaseBackup3 = "Job_CompressDatabaseBackup3";
        public const string ActionTypeCompressDatabaseBackup4 = "Job_CompressDatabaseBackup4";

        /// <summary>
        /// The value is "Job_UncompressedBackup1", which is not formed from the constant name.
        /// Search by this string when tracing these records.
        /// </summary>
        public const string ActionTypeUnCompressDatabaseBackup2 = "Job_UncompressedBackup1";

        public const string ActionTypeBackupFolder2 = "Job_BackupFolder2";

        public const string ActionTypeCompressFolderBackup2 = "Job_CompressFolderBackup2";

        public const string ActionTypeCompressFolderBackup3 = "Job_CompressFolderBackup3";
        public const string ActionTypeCompressFolderBackup4 = "Job_CompressFolderBackup4";

        public const string ActionTypeCompressDatabaseBackupCompleted2 = "Job_CompressDatabaseBackupCompleted2";
        public const string ActionTypeCompressFolderBackupCompleted2 = "Job_CompressFolderBackupCompleted2";

        public const string ActionTypeDeleteFileError2 = "Job_DeleteFileError2";
        public const string ActionTypeDeleteFolderError2 = "Job_DeleteFolderError2";

        public const string ActionTypeBackupDatabaseError3 = "Job_BackupDatabaseError3";
        /// <summary>
        /// The Ec4 and Error4 variants on either side are separate strings from Error3 and from
        /// each other.
        /// </summary>
        public const string ActionTypeBackupDatabaseErrorEc4 = "Job_BackupDatabaseErrorEc4";
        public const string ActionTypeBackupDatabaseError4 = "Job_BackupDatabaseError4";

        public const string ActionTypeBackupFolderError3 = "Job_BackupFolderError3";

        public const string ActionTypeCancellingJob1 = "Job_CancellingJob1";

        /// <summary>
        /// "Job_JobCancelled" and "Job_JobCancelled1" differ only by the suffix and do not match
        /// each other.
        /// </summary>
        public const string ActionTypeJobCancelled = "Job_JobCancelled";

        public const string ActionTypeJobCancelled1 = "Job_JobCancelled1";

        public const string ActionTypeJobRunError1 = "Job_RunError1";

        public const string ActionTypeJobLostError1 = "Job_LostError1";
        public const string ActionTypeJobLostError2 = "Job_LostError2";

        /// <summary>
        /// The value ends in "Error" ("Job_FailedSendEmailError"), although the constant name does
        /// not.
        /// </summary>
        public const string ActionTypeFailedSendEmail = "Job_FailedSendEmailError";

        public const string ActionTypeSkipDatabaseBackup2 = "Job_SkipDatabaseBackup2";
        public const string ActionTypeSkipFolderBackup2 = "Job_SkipFolderBackup2";

        public const string ActionTypeRunScriptBeforeBackup1 = "Job_RunScriptBeforeBackup1";
		public const string ActionTypeRunScriptAfterBackup1 = "Job_RunScriptAfterBackup1";

        public const string ActionTypeRunMaintenanceScript1 = "Job_RunMaintenanceScript1";

        public const string ActionTypeScriptError2 = "Job_ScriptError2";

        public const string ActionTypeScriptOutput2 = "Job_ScriptOutput2";

        public const string ActionTypeScriptOutput3 = "Job_ScriptOutput3";

        public const string ActionTypeChangeBackupType4 = "Job_ChangeBackupType4";

        /// <summary>
        /// The BrokenChain and MissedBackup constants have no ActionType prefix in their names.
        /// Their values still start with "Job_".
        /// </summary>
        public const string BrokenChainWarningMessage4 = "Job_BrokenChainWarningMessage4";

        public const string BrokenChainErrorMessage4 = "Job_BrokenChainErrorMessage4";
        /// <summary>
        /// The value ends in "CheckError", without the "Message" part that its neighbours' values
        /// carry.
        /// </summary>
        public const string BrokenChainCheckErrorMessage = "Job_BrokenChainCheckError";

        public const string BrokenChainChangeBackupTypeMessage4 = "Job_BrokenChainChangeBackupTypeMessage4";

        public const string MissedBackupChangeBackupTypeMessage3 = "Job_MissedBackupChangeBackupTypeMessage3";

        public const string ActionTypeRestoreDatabasesByTrigger = "Job_RestoreDatabasesByTrigger";

        /// <summary>
        /// Obsolete with no message or error flag, so a use gives only a compiler warning. The
        /// unsuffixed neighbour and the "3" variant remain unmarked.
        /// </summary>
        [System.Obsolete]
        public const string ActionTypeRestoreDatabasesByTrigger2 = "Job_RestoreDatabasesByTrigger2";

        public const string ActionTypeRestoreDatabasesByTrigger3 = "Job_RestoreDatabasesByTrigger3";

        public const string ActionTypeRestoreDatabaseByTrigger3 = "Job_RestoreDatabaseByTrigger3";

        public const string ActionTypeRestoreDatabaseByTriggerBackupFailed5 = "Job_RestoreDatabaseByTriggerBackupFailed5";

        public const string ActionTypeRestoreDatabaseByTriggerFailed8 = "Job_RestoreDatabaseByTriggerFailed8";

        public const string ActionTypeRestoreDatabaseByTriggerBackupNotFound5 = "Job_RestoreDatabaseByTriggerBackupNotFoundd5";

        public const string ActionTypeRestoreCancelError3 = "Job_RestoreCancelError3";

        public const string ActionTypeGetFileMaxSize = "Job_GetFileMaxSize";

        public const string ActionTypeTraceFileMaxSize1 = "Job_TraceFileMaxSize1";

        public const string ActionTypeTraceFileMaxSize3 = "Job_TraceFileMaxSize3";

        /// <summary>
        /// The value is "Job_SqlScriptOut2", not built from the constant name. The batch
        /// counterpart below follows the same pattern with "Job_BatchScriptOut2".
        /// </summary>
        public const string ActionTypeTraceScriptMessage2 = "Job_SqlScriptOut2";
        public const string ActionTypeSqlScriptSuccess = "Job_SqlScriptSuccess";

        public const string ActionTypeTraceBatchScriptMessage2 = "Job_BatchScriptOut2";

        public const string ActionTypeDifferenceVersionsErrorSynk = "Job_DifferenceVersionsSynkError";

        public const string ActionTypeSendToBadEmailError2 = "Job_SendToBadEmailError2";

        public const string ActionTypeValidateEmailError1 = "Job_ValidateEmailError1";

        public const string ActionTypeSendEmailTo1 = "Job_SendEmailTo1";

        public const string ActionTypeFailedSendEmailTo1 = "Job_FailedSendEmailTo1";

        public const string ActionTypePrefetchDatabaseItems = "Job_PrefetchDatabaseItems";

        public const string ActionTypeScriptDatabase = "Job_ScriptDatabase";

        public const string ActionTypeScriptDatabaseItems = "Job_ScriptDatabaseItems";

        public const string ActionTypeRestoreDatabaseByDate3 = "Job_RestoreDatabaseByDate3";

        /// <summary>
        /// The value "Job_RestoreDatabaseByFiles" has no numeric suffix, while the FromFiles3
        /// constant's value ends in "3". Code that compares record types sees only these strings.
        /// </summary>
        public const string ActionTypeRestoreDatabaseFromFiles2 = "Job_RestoreDatabaseByFiles";

        public const string ActionTypeRestoreDatabaseFromFiles3 = "Job_RestoreDatabaseByFiles3";

        public const string ActionTypeFailedRestoreItem2 = "Job_FailedRestoreItem2";

        public const string ActionTryRestoreByDefaultSqlServerFolder = "Job_TryRestoreByDefaultSqlServerFolder";

		public const string ActionDatabaseRestored = "Job_DatabaseRestored";

        public const string ActionTypeRestoreFilesNotFoundError = "Job_RestoreFilesNotFound";

        public const string ActionTypeRestoreObjectNotFoundError = "Job_RestoreObjectNotFoundError";

        public const string ActionTypeRestoreLastObjectNotFoundError = "Job_RestoreLastObjectNotFoundError";

        public const string ActionTypeFullBackupNotFoundError = "Job_FullBackupNotFoundError";

        public const string ActionTypeEmptyRestoreJob = "Job_EmptyRestoreJob";

        public const string ActionTypeRestoreFilesExists = "Job_RestoreFilesExists";

        public const string ActionTypeDeleteKeepedFilesAction = "Job_DeleteKeepedFilesAction";

        public const string ActionIsntExistNewFilesForRestore = "Job_IsntExistNewFilesForRestoreMessage";

        public const string ActionUnsupportLogShipping = "Job_UnsupportLogShippingMessage";

        public const string ActionLogShippingDiffWarning = "Job_LogShippingDiffWarningMessage";

        public const string ActionLogShippingUnexpectedDatabaseState = "Job_LogShippingUnexpectedDatabaseState";

        /// <summary>
        /// This constant and the log-shipping and restore constants after it end in 2 or 1 in their
        /// names. Their values carry no numeric suffix.
        /// </summary>
        public const string ActionLogShippingUnexpectedLastRestoredFile2 = "Job_LogShippingUnexpectedLastRestoredFile";

        public const string ActionLogShippingForDatabase1 = "Job_LogShippingForDatabase";

        public const string ActionInitiLogShippingForDatabase1 = "Job_InitiLogShippingForDatabase";

        public const string ActionRestoreDatabase1 = "Job_RestoreDatabase";

        public const string ActionDatabaseAlredyInStandby = "Job_DatabaseAlredyInStandby";

        public const string ActionLogShippingDatabaseIsntExists = "Job_LogShippingDatabaseIsntExists";

        public const string ActionCantCheckDatabaseState = "Job_CantCheckDatabaseState";

        public const string ActionInitLogShippingDatabaseAlredyExistsError = "Job_InitLogShippingDatabaseAlredyExistsError";

        public const string ActionTypeJobCommandLineScriptDisabled = "Job_CommandLineScriptDisabled";

        public const string ActionTypeJobSqlScriptDisabled = "Job_SqlScriptDisabled";

        public const string ActionTypeDeleteTempFiles = "Job_DeleteTempFiles";
        public const string ActionTypeDeleteTempFilesError1 = "Job_DeleteTempFilesError1";

        public const string ActionTypeSystemClockWarning1 = "Job_SystemClockWarning1";

        public const string ActionTypeJobTimeoutNotification2 = "Job_TimeoutNotification2";
        public const string ActionTypeJobTimeoutNotificationError3 = "Job_TimeoutNotificationError3";

        /// <summary>
        /// One of two record types here not under "Job_": this one is "Db_" and the next is "Dst_".
        /// </summary>
        public const string ActionTypeDbSchemaChangedMessage2 = "Db_Schema_ChangedMessage2";
        public const string ActionTypeJDst_GoogleDriveReconnectWarning = "Dst_GoogleDriveReconnectWarning";
    #region Parameters ActionType

		/// <summary>
		/// These keys are named Agent but hold "Client" values. DorneDexRecords uses the same
		/// constant names with "AgentId"/"AgentName" values, so the key depends on the class used.
		/// </summary>
		public const string ParameterKeyAgentId = "ClientId";

        public const string ParameterKeyAgentName = "ClientName";

        public const string ParameterKeyClientVersion = "ClientVersion";

        public const string ParameterKeyJobName = "JobName";

        public const string ParameterKeyTempFolder = "TempFolder";

        public const string ParameterKeyTempDriveFreeSpace = "TempDriveFreeSpace";

        public const string ParameterKeyBackupFolder = "BackupFolder";

        public const string ParameterKeyBackupDriveFreeSpace = "BackupDriveFreeSpace";

        public const string ParameterKeyErrorCount = "ErrorCount";

        /// <summary>
        /// "Database" equals SqlRecords.ParamDatabaseName, so both constants address one parameter.
        /// </summary>
        public const string ParameterKeyDatabaseName = "Database";

        public const string ParameterKeyApplicationName = "AppName";

        public const string ParameterKeyDatabaseBackupImage = "Backup";

        public const string ParameterKeyDatabaseItemTypes = "DatabaseItemTypes";

		public const string ParameterKeyArchiveEngine = "ArchiveEngine";

        public const string ParameterKeyArchiveEncryption = "ArchiveEncryption";

        public const string ParameterKeyArchivePassword = "ArchivePassword";

        public const string ParameterKeyFilePath = "FilePath";
		
		/// <summary>
		/// Shares the value "Path" with ParameterKeyPathToFolder, so either constant reads or
		/// writes the same parameter. ParameterKeyFolderName uses a different key, "Folder".
		/// </summary>
		public const string ParameterKeyFolderPath = "Path";

        public const string ParameterKeyVolumes = "Volumes";

        /// <summary>
        /// "BackupType" equals SqlRecords.ParamBackupType. LastBackupType, OldBackupType,
        /// NewBackupType and FailedBackupType below are separate keys.
        /// </summary>
        public const string ParameterKeyBackupType = "BackupType";

        /// <summary>
        /// "Error" is also the error key in DorneDexRecords and SqlRecords.
        /// </summary>
        public const string ParameterKeyErrorMessage = "Error";

        /// <summary>
        /// "Detail" and "Warning" are keys separate from "Error", so a record can hold all three
        /// values at once.
        /// </summary>
        public const string ParameterKeyDetail = "Detail";

        public const string ParameterKeyWarningMessage = "Warning";

        public const string ParameterKeyFolderName = "Folder";

		public const string ParameterKeyPathToFolder = "Path";

        /// <summary>
        /// "Script" equals DorneDexRecords.ParameterKeyScriptName.
        /// </summary>
        public const string ParameterKeyScriptName = "Script";

        public const string ParameterKeyLastBackupType = "LastBackupType";

        public const string ParameterKeyLastBackupTime = "LastBackupTime";

        public const string ParameterKeyComputerName = "Computer";

        public const string ParamterKeyDiskSN = "DiskSN";

        public const string ParameterKeyDateName = "Date";

        public const string ParameterKeySourceDatabaseName = "SourceDatabase";

        public const string ParameterKeyDestinationDatabaseName = "DestinationDatabase";

        public const string ParameterKeyDestinationTypeName = "DestinationType";

        public const string ParameterKeyDestinationConfigurationName = "DestinationConfiguration";

        public const string ParameterKeyMessage = "Message";

        public const string ParameterKeyHelpLink = "HelpLink";

        public const string ParameterKeySize = "Size";

        /// <summary>
        /// The SqlServer keys and the Dbms keys are separate strings, so a value written under one
        /// set is not found under the other.
        /// </summary>
        public const string ParameterKeySqlServerName = "SqlServerName";

        public const string ParameterKeySqlServerType = "SqlServerType";

        public const string ParameterKeySqlServerVersion = "SqlServerVersion";

        public const string ParameterKeyDbmsTypeName = "DbmsTypeName";
        public const string ParameterKeyDbmsConnectionName = "DbmsConnectionName";
        public const string ParameterKeyDbmsVersion = "DbmsVersion";

		public const string ParameterKeyOutput = "Output";

        public const string ParameterKeyExitCode = "ExitCode";

        public const string ParameterKeyOldBackupType = "OldBackupType";

        public const string ParameterKeyNewBackupType = "NewBackupType";

        public const string ParameterKeyFailedBackupType = "FailedBackupType";

        public const string ParameterKeyUserFullName = "UserFullName";

        /// <summary>
        /// The value "Text" is distinct from ParameterKeyMessage's "Message". The two keys do not
        /// alias.
        /// </summary>
        public const string ParameterKeyMessageText = "Text";

        public const string ParameterKeyCount = "Count";

        /// <summary>
        /// This is the only key here that starts with an underscore. The two ParameterValue
        /// constants below are values for this key, not keys themselves.
        /// </summary>
        public const string ParameterKeyEntryType = "_entry-type";

        /// <summary>
        /// "sql" is one of the two values defined for the "_entry-type" key.
        /// </summary>
        public const string ParameterValueSqlEntryType = "sql";

        /// <summary>
        /// "con" is the other value defined for the "_entry-type" key.
        /// </summary>
        public const string ParameterValueConsoleEntryType = "con";

        public const string ParameterKeyEmailAddresses = "EmailAddresses";

        public const string ParameterKeyUrl = "Url";

		public const string ParameterKeyBackupToolsName = "BackupToolsName";

        public const string ParameterKeyBackupToolsVersion = "BackupToolsVersion";

        public const string ParameterKeyRestoreStatus = "RestoreStatus";

        public const string ParameterKeyClockDelta = "ClockDelta";

        public const string ParameterKeyTimeout = "Timeout";

        /// <summary>
        /// "ErrorCode" is a separate key from DorneDexRecords' "Code", so the two do not share a
        /// parameter.
        /// </summary>
        public const string ParameterKeyErrorCode = "ErrorCode";

        #endregion
    }
}
