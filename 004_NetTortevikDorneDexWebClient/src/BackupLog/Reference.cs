namespace Net.Tortevik.DorneDex.Web.Client.BackupLog {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BackupObjectType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.B" +
        "ackup")]
    public enum BackupObjectType : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Database = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Folder = 4,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BackupStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.B" +
        "ackup")]
    public enum BackupStatus : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Skipped = 4,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BackupObjectStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.B" +
        "ackup")]
    public enum BackupObjectStatus : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Skipped = 4,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="BackupLog.IBackupLog")]
    public interface IBackupLog {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLog/GetBackupObjectInfo", ReplyAction="http://tempuri.org/IBackupLog/GetBackupObjectInfoResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo GetBackupObjectInfo(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLog/GetBackupJobInfo", ReplyAction="http://tempuri.org/IBackupLog/GetBackupJobInfoResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.JobShortInfo GetBackupJobInfo(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLog/GetBackupsForRestore", ReplyAction="http://tempuri.org/IBackupLog/GetBackupsForRestoreResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo[] GetBackupsForRestore(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLog/GetBackupsForRestoreEx", ReplyAction="http://tempuri.org/IBackupLog/GetBackupsForRestoreExResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupInfo[] GetBackupsForRestoreEx(string agentKey, long backupObjectId, System.Nullable<int> destinationId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLog/GetBackupsForCleanup", ReplyAction="http://tempuri.org/IBackupLog/GetBackupsForCleanupResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo[] GetBackupsForCleanup(string agentKey, Net.Tortevik.DorneDex.Web.Client.BackupLog.CleanupInfo cleanupInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLog/DeleteBackupFiles", ReplyAction="http://tempuri.org/IBackupLog/DeleteBackupFilesResponse")]
        void DeleteBackupFiles(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLog/DeleteBackupFilesList", ReplyAction="http://tempuri.org/IBackupLog/DeleteBackupFilesListResponse")]
        void DeleteBackupFilesList(string agentKey, long[] backupObjectIds, System.Nullable<int> pageSize);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="BackupLog.IBackupLogREST")]
    public interface IBackupLogREST {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLogREST/GetBackupObjectInfoREST", ReplyAction="http://tempuri.org/IBackupLogREST/GetBackupObjectInfoRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunUploadResultREST GetBackupObjectInfoREST(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLogREST/GetBackupJobInfoREST", ReplyAction="http://tempuri.org/IBackupLogREST/GetBackupJobInfoRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.JobShortInfoREST GetBackupJobInfoREST(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLogREST/GetBackupsForRestoreREST", ReplyAction="http://tempuri.org/IBackupLogREST/GetBackupsForRestoreRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunUploadResultsREST GetBackupsForRestoreREST(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLogREST/GetBackupsForRestoreExREST", ReplyAction="http://tempuri.org/IBackupLogREST/GetBackupsForRestoreExRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunsREST GetBackupsForRestoreExREST(string agentKey, long backupObjectId, string destinationId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLogREST/GetBackupsForCleanupREST", ReplyAction="http://tempuri.org/IBackupLogREST/GetBackupsForCleanupRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.JobRunUploadResultsREST GetBackupsForCleanupREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.BackupLog.CleanupInfo cleanupInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLogREST/DeleteBackupFilesREST", ReplyAction="http://tempuri.org/IBackupLogREST/DeleteBackupFilesRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseVoid DeleteBackupFilesREST(string agentKey, long backupObjectId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupLogREST/DeleteBackupFilesListREST", ReplyAction="http://tempuri.org/IBackupLogREST/DeleteBackupFilesListRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseVoid DeleteBackupFilesListREST(string agentKey, long[] backupObjectIds, string pageSize);
    }
}
