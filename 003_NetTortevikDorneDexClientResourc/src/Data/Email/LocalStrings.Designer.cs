namespace Net.Tortevik.DorneDex.Client.Resources.Data.Email {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Net.Tortevik.DorneDex.Client.Resources.Data.Email.LocalStrings", typeof(LocalStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AccessDeniedErrorMessage {
            get {
                return ResourceManager.GetString("AccessDeniedErrorMessage", resourceCulture);
            }
        }
        
        public static string AccountNotFoundError {
            get {
                return ResourceManager.GetString("AccountNotFoundError", resourceCulture);
            }
        }
        
        public static string AgentAuthorizationErrorMessage {
            get {
                return ResourceManager.GetString("AgentAuthorizationErrorMessage", resourceCulture);
            }
        }
        
        public static string AgentNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("AgentNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string AgentOfJobNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("AgentOfJobNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string AgentRegistrationErrorMessage {
            get {
                return ResourceManager.GetString("AgentRegistrationErrorMessage", resourceCulture);
            }
        }
        
        public static string AgentStatusUpdateErrorMessage {
            get {
                return ResourceManager.GetString("AgentStatusUpdateErrorMessage", resourceCulture);
            }
        }
        
        public static string BackupAlreadyFinishedErrorMessage {
            get {
                return ResourceManager.GetString("BackupAlreadyFinishedErrorMessage", resourceCulture);
            }
        }
        
        public static string BackupFileNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("BackupFileNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string BackupFileOfAnotherBackupErrorMessage {
            get {
                return ResourceManager.GetString("BackupFileOfAnotherBackupErrorMessage", resourceCulture);
            }
        }
        
        public static string BackupNotFoundErrorMessage3 {
            get {
                return ResourceManager.GetString("BackupNotFoundErrorMessage3", resourceCulture);
            }
        }
        
        public static string BackupObjectNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("BackupObjectNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string BackupObjectOfAnotherAccountErrorMessage {
            get {
                return ResourceManager.GetString("BackupObjectOfAnotherAccountErrorMessage", resourceCulture);
            }
        }
        
        public static string BackupObjectResultNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("BackupObjectResultNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string ClientReceiverAnotherAccountErrorMessage {
            get {
                return ResourceManager.GetString("ClientReceiverAnotherAccountErrorMessage", resourceCulture);
            }
        }
        
        public static string ClientReceiverNotFoundErrorMessage1 {
            get {
                return ResourceManager.GetString("ClientReceiverNotFoundErrorMessage1", resourceCulture);
            }
        }
        
        public static string DestinationNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("DestinationNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string DestinationOfAnotherAgentErrorMessage {
            get {
                return ResourceManager.GetString("DestinationOfAnotherAgentErrorMessage", resourceCulture);
            }
        }
        
        public static string DownloadAlreadyFinishedErrorMessage {
            get {
                return ResourceManager.GetString("DownloadAlreadyFinishedErrorMessage", resourceCulture);
            }
        }
        
        public static string DownloadAnotherBackupErrorMessage {
            get {
                return ResourceManager.GetString("DownloadAnotherBackupErrorMessage", resourceCulture);
            }
        }
        
        public static string DownloadFileAlreadyFinishedErrorMessage {
            get {
                return ResourceManager.GetString("DownloadFileAlreadyFinishedErrorMessage", resourceCulture);
            }
        }
        
        public static string DownloadFileNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("DownloadFileNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string DownloadNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("DownloadNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string DownloadOfAnotherAgentErrorMessage {
            get {
                return ResourceManager.GetString("DownloadOfAnotherAgentErrorMessage", resourceCulture);
            }
        }
        
        public static string DownloadStatusInvalid {
            get {
                return ResourceManager.GetString("DownloadStatusInvalid", resourceCulture);
            }
        }
        
        public static string DuplicateAgentNameMessage {
            get {
                return ResourceManager.GetString("DuplicateAgentNameMessage", resourceCulture);
            }
        }
        
        public static string InvalidClientKeyErrorMessage {
            get {
                return ResourceManager.GetString("InvalidClientKeyErrorMessage", resourceCulture);
            }
        }
        
        public static string InvalidMessageIdError {
            get {
                return ResourceManager.GetString("InvalidMessageIdError", resourceCulture);
            }
        }
        
        public static string InvalidSecretKeyMessage {
            get {
                return ResourceManager.GetString("InvalidSecretKeyMessage", resourceCulture);
            }
        }
        
        public static string JobNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("JobNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string M_BackupArvhiceSizeCaption {
            get {
                return ResourceManager.GetString("M_BackupArvhiceSizeCaption", resourceCulture);
            }
        }
        
        public static string M_BackupTypeCaption {
            get {
                return ResourceManager.GetString("M_BackupTypeCaption", resourceCulture);
            }
        }
        
        public static string M_ComputerCaption {
            get {
                return ResourceManager.GetString("M_ComputerCaption", resourceCulture);
            }
        }
        
        public static string M_DatabaseCountText1 {
            get {
                return ResourceManager.GetString("M_DatabaseCountText1", resourceCulture);
            }
        }
        
        public static string M_DatabaseObjectTypeName {
            get {
                return ResourceManager.GetString("M_DatabaseObjectTypeName", resourceCulture);
            }
        }
        
        public static string M_DateCaption {
            get {
                return ResourceManager.GetString("M_DateCaption", resourceCulture);
            }
        }
        
        public static string M_Days {
            get {
                return ResourceManager.GetString("M_Days", resourceCulture);
            }
        }
        
        public static string M_DiffBackup {
            get {
                return ResourceManager.GetString("M_DiffBackup", resourceCulture);
            }
        }
        
        public static string M_DiffBackupShort {
            get {
                return ResourceManager.GetString("M_DiffBackupShort", resourceCulture);
            }
        }
        
        public static string M_ErrorLogMarker {
            get {
                return ResourceManager.GetString("M_ErrorLogMarker", resourceCulture);
            }
        }
        
        public static string M_FailedResult {
            get {
                return ResourceManager.GetString("M_FailedResult", resourceCulture);
            }
        }
        
        public static string M_FolderBackup {
            get {
                return ResourceManager.GetString("M_FolderBackup", resourceCulture);
            }
        }
        
        public static string M_FolderCountText1 {
            get {
                return ResourceManager.GetString("M_FolderCountText1", resourceCulture);
            }
        }
        
        public static string M_FolderObjectTypeName {
            get {
                return ResourceManager.GetString("M_FolderObjectTypeName", resourceCulture);
            }
        }
        
        public static string M_FullBackup {
            get {
                return ResourceManager.GetString("M_FullBackup", resourceCulture);
            }
        }
        
        public static string M_FullBackupShort {
            get {
                return ResourceManager.GetString("M_FullBackupShort", resourceCulture);
            }
        }
        
        public static string M_FullCopyBackupShort {
            get {
                return ResourceManager.GetString("M_FullCopyBackupShort", resourceCulture);
            }
        }
        
        public static string M_HeaderBackupFailedText1 {
            get {
                return ResourceManager.GetString("M_HeaderBackupFailedText1", resourceCulture);
            }
        }
        
        public static string M_HeaderBackupSuccessText1 {
            get {
                return ResourceManager.GetString("M_HeaderBackupSuccessText1", resourceCulture);
            }
        }
        
        public static string M_HeaderRestoreFailedText {
            get {
                return ResourceManager.GetString("M_HeaderRestoreFailedText", resourceCulture);
            }
        }
        
        public static string M_HeaderRestoreSuccessText {
            get {
                return ResourceManager.GetString("M_HeaderRestoreSuccessText", resourceCulture);
            }
        }
        
        public static string M_IncBackupShort {
            get {
                return ResourceManager.GetString("M_IncBackupShort", resourceCulture);
            }
        }
        
        public static string M_InToday {
            get {
                return ResourceManager.GetString("M_InToday", resourceCulture);
            }
        }
        
        public static string M_JobCaption {
            get {
                return ResourceManager.GetString("M_JobCaption", resourceCulture);
            }
        }
        
        public static string M_JobDetailedLogLabel {
            get {
                return ResourceManager.GetString("M_JobDetailedLogLabel", resourceCulture);
            }
        }
        
        public static string M_JobExecLogSubject {
            get {
                return ResourceManager.GetString("M_JobExecLogSubject", resourceCulture);
            }
        }
        
        public static string M_JobExecLogSubjectTrialExpireTmplate {
            get {
                return ResourceManager.GetString("M_JobExecLogSubjectTrialExpireTmplate", resourceCulture);
            }
        }
        
        public static string M_JobFailedMailSubject1 {
            get {
                return ResourceManager.GetString("M_JobFailedMailSubject1", resourceCulture);
            }
        }
        
        public static string M_JobNextBackupLabel {
            get {
                return ResourceManager.GetString("M_JobNextBackupLabel", resourceCulture);
            }
        }
        
        public static string M_JobNextStartLabel {
            get {
                return ResourceManager.GetString("M_JobNextStartLabel", resourceCulture);
            }
        }
        
        public static string M_JobRunTimeoutSubject2 {
            get {
                return ResourceManager.GetString("M_JobRunTimeoutSubject2", resourceCulture);
            }
        }
        
        public static string M_JobSuccessMailSubject1 {
            get {
                return ResourceManager.GetString("M_JobSuccessMailSubject1", resourceCulture);
            }
        }
        
        public static string M_JobWarningDetailedLogLabel {
            get {
                return ResourceManager.GetString("M_JobWarningDetailedLogLabel", resourceCulture);
            }
        }
        
        public static string M_LicenseUpgradeLink {
            get {
                return ResourceManager.GetString("M_LicenseUpgradeLink", resourceCulture);
            }
        }
        
        public static string M_LogTranCopyBackupShort {
            get {
                return ResourceManager.GetString("M_LogTranCopyBackupShort", resourceCulture);
            }
        }
        
        public static string M_LostNotificationMessage {
            get {
                return ResourceManager.GetString("M_LostNotificationMessage", resourceCulture);
            }
        }
        
        public static string M_MailTemplateDefaultSignature {
            get {
                return ResourceManager.GetString("M_MailTemplateDefaultSignature", resourceCulture);
            }
        }
        
        public static string M_MailTestSubject {
            get {
                return ResourceManager.GetString("M_MailTestSubject", resourceCulture);
            }
        }
        
        public static string M_Offline {
            get {
                return ResourceManager.GetString("M_Offline", resourceCulture);
            }
        }
        
        public static string M_Online {
            get {
                return ResourceManager.GetString("M_Online", resourceCulture);
            }
        }
        
        public static string M_SeeDetailesText {
            get {
                return ResourceManager.GetString("M_SeeDetailesText", resourceCulture);
            }
        }
        
        public static string M_SkippedResult {
            get {
                return ResourceManager.GetString("M_SkippedResult", resourceCulture);
            }
        }
        
        public static string M_SqlDownSubject {
            get {
                return ResourceManager.GetString("M_SqlDownSubject", resourceCulture);
            }
        }
        
        public static string M_SuccessResult {
            get {
                return ResourceManager.GetString("M_SuccessResult", resourceCulture);
            }
        }
        
        public static string M_SummaryMailSubject {
            get {
                return ResourceManager.GetString("M_SummaryMailSubject", resourceCulture);
            }
        }
        
        public static string M_SummaryMailText {
            get {
                return ResourceManager.GetString("M_SummaryMailText", resourceCulture);
            }
        }
        
        public static string M_SummaryMailTitle {
            get {
                return ResourceManager.GetString("M_SummaryMailTitle", resourceCulture);
            }
        }
        
        public static string M_SummaryText1 {
            get {
                return ResourceManager.GetString("M_SummaryText1", resourceCulture);
            }
        }
        
        public static string M_SummaryText11 {
            get {
                return ResourceManager.GetString("M_SummaryText11", resourceCulture);
            }
        }
        
        public static string M_TranLogBackup {
            get {
                return ResourceManager.GetString("M_TranLogBackup", resourceCulture);
            }
        }
        
        public static string M_TranLogBackupShort {
            get {
                return ResourceManager.GetString("M_TranLogBackupShort", resourceCulture);
            }
        }
        
        public static string M_TrialExpairMessage {
            get {
                return ResourceManager.GetString("M_TrialExpairMessage", resourceCulture);
            }
        }
        
        public static string M_UnknownResult {
            get {
                return ResourceManager.GetString("M_UnknownResult", resourceCulture);
            }
        }
        
        public static string M_UnsubscribeJobNotificationText1 {
            get {
                return ResourceManager.GetString("M_UnsubscribeJobNotificationText1", resourceCulture);
            }
        }
        
        public static string M_UnsubscribeLabel {
            get {
                return ResourceManager.GetString("M_UnsubscribeLabel", resourceCulture);
            }
        }
        
        public static string M_WarningLogMarker {
            get {
                return ResourceManager.GetString("M_WarningLogMarker", resourceCulture);
            }
        }
        
        public static string M_WarningResult {
            get {
                return ResourceManager.GetString("M_WarningResult", resourceCulture);
            }
        }
        
        public static string MN_Footer {
            get {
                return ResourceManager.GetString("MN_Footer", resourceCulture);
            }
        }
        
        public static string MN_Footer1 {
            get {
                return ResourceManager.GetString("MN_Footer1", resourceCulture);
            }
        }
        
        public static string MN_NotificateDB {
            get {
                return ResourceManager.GetString("MN_NotificateDB", resourceCulture);
            }
        }
        
        public static string MN_NotificateDB2 {
            get {
                return ResourceManager.GetString("MN_NotificateDB2", resourceCulture);
            }
        }
        
        public static string MN_NotificateDIsk {
            get {
                return ResourceManager.GetString("MN_NotificateDIsk", resourceCulture);
            }
        }
        
        public static string MN_SubHeader {
            get {
                return ResourceManager.GetString("MN_SubHeader", resourceCulture);
            }
        }
        
        public static string MN_Subject {
            get {
                return ResourceManager.GetString("MN_Subject", resourceCulture);
            }
        }
        
        public static string MN_Unsubscribe {
            get {
                return ResourceManager.GetString("MN_Unsubscribe", resourceCulture);
            }
        }
        
        public static string MN_Unsubscribe2 {
            get {
                return ResourceManager.GetString("MN_Unsubscribe2", resourceCulture);
            }
        }
        
        public static string ProviderName {
            get {
                return ResourceManager.GetString("ProviderName", resourceCulture);
            }
        }
        
        public static string RestoreAnotherBackupErrorMessage {
            get {
                return ResourceManager.GetString("RestoreAnotherBackupErrorMessage", resourceCulture);
            }
        }
        
        public static string RestoreNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("RestoreNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string RestoreOfAnotherAgentErrorMessage {
            get {
                return ResourceManager.GetString("RestoreOfAnotherAgentErrorMessage", resourceCulture);
            }
        }
        
        public static string RestoreStatusInvalidErrorMessage {
            get {
                return ResourceManager.GetString("RestoreStatusInvalidErrorMessage", resourceCulture);
            }
        }
        
        public static string ServiceName {
            get {
                return ResourceManager.GetString("ServiceName", resourceCulture);
            }
        }
        
        public static string SqlConnectionNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("SqlConnectionNotFoundErrorMessage", resourceCulture);
            }
        }
        
        public static string WrongAgentErrorMessage {
            get {
                return ResourceManager.GetString("WrongAgentErrorMessage", resourceCulture);
            }
        }
        
        public static string WrongBackupJobErrorMessage {
            get {
                return ResourceManager.GetString("WrongBackupJobErrorMessage", resourceCulture);
            }
        }
        
        public static string WrongDestinationErrorMessage {
            get {
                return ResourceManager.GetString("WrongDestinationErrorMessage", resourceCulture);
            }
        }
        
        public static string WrongJobAgentErrorMessage {
            get {
                return ResourceManager.GetString("WrongJobAgentErrorMessage", resourceCulture);
            }
        }
        
        public static string WrongJobNotContaintAnyDatabase {
            get {
                return ResourceManager.GetString("WrongJobNotContaintAnyDatabase", resourceCulture);
            }
        }
        
        public static string WrongJobNotContaintAnyDestination {
            get {
                return ResourceManager.GetString("WrongJobNotContaintAnyDestination", resourceCulture);
            }
        }
    }
}
