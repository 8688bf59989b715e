namespace Net.Tortevik.DorneDex.Web.Client.JobTrace {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BackupObjectStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backu" +
        "p")]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BackupStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backu" +
        "p")]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="EmailState", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backu" +
        "p")]
    public enum EmailState : byte {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unsubscribed = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadEmail = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="JobTrace.IJobTrace")]
    public interface IJobTrace {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/BeginJob", ReplyAction="http://tempuri.org/IJobTrace/BeginJobResponse")]
        JobRunParameters BeginJob(string agentKey, JobBeginInfo beginInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/EndJob", ReplyAction="http://tempuri.org/IJobTrace/EndJobResponse")]
        JobEndResult EndJob(string agentKey, JobEndInfo endInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/TraceBackupObject", ReplyAction="http://tempuri.org/IJobTrace/TraceBackupObjectResponse")]
        long TraceBackupObject(string agentKey, BackupObjectInfo objectInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/TraceBackupLog", ReplyAction="http://tempuri.org/IJobTrace/TraceBackupLogResponse")]
        long TraceBackupLog(string agentKey, BackupLogInfo logInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/TraceBackupLogs", ReplyAction="http://tempuri.org/IJobTrace/TraceBackupLogsResponse")]
        long[] TraceBackupLogs(string agentKey, BackupLogInfo[] logInfos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/TraceBackupObjectResult", ReplyAction="http://tempuri.org/IJobTrace/TraceBackupObjectResultResponse")]
        long TraceBackupObjectResult(string agentKey, BackupObjectResultInfo resultInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/GetJobPlanViolations", ReplyAction="http://tempuri.org/IJobTrace/GetJobPlanViolationsResponse")]
        JobPlanViolationsInfo GetJobPlanViolations(string agentKey, int jobId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/GetBackupItems", ReplyAction="http://tempuri.org/IJobTrace/GetBackupItemsResponse")]
        BackupItemInfo[] GetBackupItems(string agentKey, BackupListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/GetBackupItem", ReplyAction="http://tempuri.org/IJobTrace/GetBackupItemResponse")]
        BackupItemInfo GetBackupItem(string agentKey, BackupItemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/UploadJobBackup", ReplyAction="http://tempuri.org/IJobTrace/UploadJobBackupResponse")]
        JobBackupResponse UploadJobBackup(string agentKey, JobBackupRecord backupRecord);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/UploadJobBackupX", ReplyAction="http://tempuri.org/IJobTrace/UploadJobBackupXResponse")]
        System.Xml.XmlElement UploadJobBackupX(string agentKey, System.Xml.XmlElement backupRecord);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/AppendLogRecords", ReplyAction="http://tempuri.org/IJobTrace/AppendLogRecordsResponse")]
        JobBackupLogsResponse AppendLogRecords(string agentKey, JobBackupLogsRecord logsRecord);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/TraceNextBackupInfo", ReplyAction="http://tempuri.org/IJobTrace/TraceNextBackupInfoResponse")]
        void TraceNextBackupInfo(string agentKey, BackupSchedulePointInfo2 backupSchedulePoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/GetJobInfo", ReplyAction="http://tempuri.org/IJobTrace/GetJobInfoResponse")]
        string GetJobInfo(string agentKey, int jobId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/ValidateEmails", ReplyAction="http://tempuri.org/IJobTrace/ValidateEmailsResponse")]
        ValidationEmailResultInfo[] ValidateEmails(string agentKey, string[] emailList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/ImportJob", ReplyAction="http://tempuri.org/IJobTrace/ImportJobResponse")]
        ImportJobResultDto ImportJob(string secretKey, string AgentKey, ImportJobRequestDto data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTrace/SendJobRunsTooLongAlert", ReplyAction="http://tempuri.org/IJobTrace/SendJobRunsTooLongAlertResponse")]
        void SendJobRunsTooLongAlert(string agentKey, JobRunsTooLongAlertDto data);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="JobTrace.IJobTraceREST")]
    public interface IJobTraceREST {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/BeginJobREST", ReplyAction="http://tempuri.org/IJobTraceREST/BeginJobRESTResponse")]
        JobRunParametersREST BeginJobREST(string agentKey, JobBeginInfo beginInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/EndJobREST", ReplyAction="http://tempuri.org/IJobTraceREST/EndJobRESTResponse")]
        JobEndResultREST EndJobREST(string agentKey, JobEndInfo endInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/TraceBackupObjectREST", ReplyAction="http://tempuri.org/IJobTraceREST/TraceBackupObjectRESTResponse")]
        RestResponseLong TraceBackupObjectREST(string agentKey, BackupObjectInfo objectInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/TraceBackupLogREST", ReplyAction="http://tempuri.org/IJobTraceREST/TraceBackupLogRESTResponse")]
        RestResponseLong TraceBackupLogREST(string agentKey, BackupLogInfo logInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/TraceBackupLogsREST", ReplyAction="http://tempuri.org/IJobTraceREST/TraceBackupLogsRESTResponse")]
        RestResponseLongs TraceBackupLogsREST(string agentKey, BackupLogInfo[] logInfos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/TraceBackupObjectResultREST", ReplyAction="http://tempuri.org/IJobTraceREST/TraceBackupObjectResultRESTResponse")]
        RestResponseLong TraceBackupObjectResultREST(string agentKey, BackupObjectResultInfo resultInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/GetJobPlanViolationsREST", ReplyAction="http://tempuri.org/IJobTraceREST/GetJobPlanViolationsRESTResponse")]
        JobPlanViolationsInfoREST GetJobPlanViolationsREST(string agentKey, int jobId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/GetBackupItemsREST", ReplyAction="http://tempuri.org/IJobTraceREST/GetBackupItemsRESTResponse")]
        JobRunItemsREST GetBackupItemsREST(string agentKey, BackupListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/GetBackupItemREST", ReplyAction="http://tempuri.org/IJobTraceREST/GetBackupItemRESTResponse")]
        JobRunItemREST GetBackupItemREST(string agentKey, BackupItemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/UploadJobBackupREST", ReplyAction="http://tempuri.org/IJobTraceREST/UploadJobBackupRESTResponse")]
        JobRunResponseREST UploadJobBackupREST(string agentKey, JobBackupRecord backupRecord);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/UploadJobBackupXREST", ReplyAction="http://tempuri.org/IJobTraceREST/UploadJobBackupXRESTResponse")]
        XElementREST UploadJobBackupXREST(string agentKey, System.Xml.XmlElement backupRecord);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/AppendLogRecordsREST", ReplyAction="http://tempuri.org/IJobTraceREST/AppendLogRecordsRESTResponse")]
        JobRunLogsResponseREST AppendLogRecordsREST(string agentKey, JobBackupLogsRecord logsRecord);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/TraceNextBackupInfoREST", ReplyAction="http://tempuri.org/IJobTraceREST/TraceNextBackupInfoRESTResponse")]
        RestResponseVoid TraceNextBackupInfoREST(string agentKey, BackupSchedulePointInfo2 backupSchedulePoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/GetJobInfoREST", ReplyAction="http://tempuri.org/IJobTraceREST/GetJobInfoRESTResponse")]
        RestResponseString GetJobInfoREST(string agentKey, int jobId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/ValidateEmailsREST", ReplyAction="http://tempuri.org/IJobTraceREST/ValidateEmailsRESTResponse")]
        ValidationEmailResultInfosREST ValidateEmailsREST(string agentKey, string[] emailList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/ImportJobREST", ReplyAction="http://tempuri.org/IJobTraceREST/ImportJobRESTResponse")]
        ImportJobResultREST ImportJobREST(string secretKey, string AgentKey, ImportJobRequestDto data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTraceREST/SendJobRunsTooLongAlertREST", ReplyAction="http://tempuri.org/IJobTraceREST/SendJobRunsTooLongAlertRESTResponse")]
        RestResponseVoid SendJobRunsTooLongAlertREST(string agentKey, JobRunsTooLongAlertDto data);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="JobEndStatusResult", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backu" +
        "p")]
    public enum JobEndStatusResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Already = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Severity", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backu" +
        "p")]
    public enum Severity : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Debug = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Info = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 4,
    }
}

namespace Net.Tortevik.DorneDex.Web.Client.Listener {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Listener.IListener")]
    public interface IListener {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IListener/Check", ReplyAction="http://tempuri.org/IListener/CheckResponse")]
        Net.Tortevik.DorneDex.Messages.Client.Core.CheckupResult Check(int agentId, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IListener/ConfirmCheck", ReplyAction="http://tempuri.org/IListener/ConfirmCheckResponse")]
        void ConfirmCheck(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.CheckupResult checkupResult);
    }
}

namespace Net.Tortevik.DorneDex.Web.Client.Logging {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Logging.ILogging")]
    public interface ILogging {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/UploadLogChunk", ReplyAction="http://tempuri.org/ILogging/UploadLogChunkResponse")]
        void UploadLogChunk(string agentKey, string agentId, LogInfo logInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/UploadFileChunk", ReplyAction="http://tempuri.org/ILogging/UploadFileChunkResponse")]
        void UploadFileChunk(string agentKey, FileChunkInfoDto chunkInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogging/SendLogToDevelopers", ReplyAction="http://tempuri.org/ILogging/SendLogToDevelopersResponse")]
        void SendLogToDevelopers(string agentKey, SendLogInfoDto logInfo);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Logging.ILoggingREST")]
    public interface ILoggingREST {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILoggingREST/UploadLogChunkREST", ReplyAction="http://tempuri.org/ILoggingREST/UploadLogChunkRESTResponse")]
        RestResponseVoid UploadLogChunkREST(string agentKey, LogInfo logInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILoggingREST/UploadFileChunkREST", ReplyAction="http://tempuri.org/ILoggingREST/UploadFileChunkRESTResponse")]
        RestResponseVoid UploadFileChunkREST(string agentKey, FileChunkInfoDto chunkInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILoggingREST/SendLogToDevelopersREST", ReplyAction="http://tempuri.org/ILoggingREST/SendLogToDevelopersRESTResponse")]
        RestResponseVoid SendLogToDevelopersREST(string agentKey, SendLogInfoDto logInfo);
    }
}
namespace Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MonitoringDataBase.IMonitoringDataBase")]
    public interface IMonitoringDataBase {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringDataBase/PutStatisicDataBase", ReplyAction="http://tempuri.org/IMonitoringDataBase/PutStatisicDataBaseResponse")]
        void PutStatisicDataBase(string agentKey, string dataOfDataBase);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringDataBase/NotifyAboutBadConnectionWithDbms", ReplyAction="http://tempuri.org/IMonitoringDataBase/NotifyAboutBadConnectionWithDbmsResponse")]
        void NotifyAboutBadConnectionWithDbms(string agentKey, StateDbmsInfo[] stateDbmsInfos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringDataBase/GetSignOfNotifyAboutBadConnectionWithDbms", ReplyAction="http://tempuri.org/IMonitoringDataBase/GetSignOfNotifyAboutBadConnectionWithDbmsResponse")]
        bool GetSignOfNotifyAboutBadConnectionWithDbms(string agentKey);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MonitoringDataBase.IMonitoringDataBaseREST")]
    public interface IMonitoringDataBaseREST {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringDataBaseREST/PutStatisicDataBaseREST", ReplyAction="http://tempuri.org/IMonitoringDataBaseREST/PutStatisicDataBaseRESTResponse")]
        RestResponseVoid PutStatisicDataBaseREST(string agentKey, string dataOfDataBase);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringDataBaseREST/NotifyAboutBadConnectionWithDbmsREST", ReplyAction="http://tempuri.org/IMonitoringDataBaseREST/NotifyAboutBadConnectionWithDbmsRESTResponse")]
        RestResponseVoid NotifyAboutBadConnectionWithDbmsREST(string agentKey, StateDbmsInfo[] stateDbmsInfos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringDataBaseREST/GetSignOfNotifyAboutBadConnectionWithDbmsREST" +
            "", ReplyAction="http://tempuri.org/IMonitoringDataBaseREST/GetSignOfNotifyAboutBadConnectionWithDbmsRESTResponse")]
        RestResponseBool GetSignOfNotifyAboutBadConnectionWithDbmsREST(string agentKey);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServerType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Log.StateDbms")]
    public enum ServerType : byte {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LocalSqlServer = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AzureSqlServer = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoteSqlServer = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MySqlServer = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PhpMyAdminServer = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostgreSql = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AmazonRdsSqlServer = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MySQLWithXtrabackup = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MongoDB = 9,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="StateActivityDbms", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Log.StateDbms")]
    public enum StateActivityDbms : byte {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Available = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAvailable = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotSet = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSet = 2,
    }
}

namespace Net.Tortevik.DorneDex.Web.Client.MonitoringFolder {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MonitoringFolder.IMonitoringFolder")]
    public interface IMonitoringFolder {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringFolder/CleanFolderStatistick", ReplyAction="http://tempuri.org/IMonitoringFolder/CleanFolderStatistickResponse")]
        void CleanFolderStatistick(string agentKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringFolder/PutFolderStatistick", ReplyAction="http://tempuri.org/IMonitoringFolder/PutFolderStatistickResponse")]
        ResponseSync PutFolderStatistick(string agentKey, FolderDataInfo[] folderDataInfos);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MonitoringFolder.IMonitoringFolderREST")]
    public interface IMonitoringFolderREST {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringFolderREST/CleanFolderStatistickREST", ReplyAction="http://tempuri.org/IMonitoringFolderREST/CleanFolderStatistickRESTResponse")]
        RestResponseVoid CleanFolderStatistickREST(string agentKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoringFolderREST/PutFolderStatistickREST", ReplyAction="http://tempuri.org/IMonitoringFolderREST/PutFolderStatistickRESTResponse")]
        ResponseSyncREST PutFolderStatistickREST(string agentKey, FolderDataInfo[] folderDataInfos);
    }
}

namespace Net.Tortevik.DorneDex.Web.Client.Notifer {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Notifer.INotifer")]
    public interface INotifer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifer/SendEmail", ReplyAction="http://tempuri.org/INotifer/SendEmailResponse")]
        string SendEmail(EmailInfo emailInfo);
    }
}

namespace Net.Tortevik.DorneDex.Web.Client.OAuth2 {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="OAuth2.IOAuth2")]
    public interface IOAuth2 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOAuth2/GetTokenInfo", ReplyAction="http://tempuri.org/IOAuth2/GetTokenInfoResponse")]
        TokenInfo GetTokenInfo(string agentKey, int destinationId);
    }
}

namespace Net.Tortevik.DorneDex.Web.Client.QuickListener {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="QuickListener.IQuickListener")]
    public interface IQuickListener {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQuickListener/Check", ReplyAction="http://tempuri.org/IQuickListener/CheckResponse")]
        CheckupResult Check(int agentId, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQuickListener/Check2", ReplyAction="http://tempuri.org/IQuickListener/Check2Response")]
        CheckupResult Check2(string agentKey, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQuickListener/Check3", ReplyAction="http://tempuri.org/IQuickListener/Check3Response")]
        CheckupResult Check3(string agentKey, string requestTag, System.Guid sessionId);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="QuickListener.IQuickListenerREST")]
    public interface IQuickListenerREST {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQuickListenerREST/CheckREST", ReplyAction="http://tempuri.org/IQuickListenerREST/CheckRESTResponse")]
        CheckupResultREST CheckREST(int agentId, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQuickListenerREST/Check2REST", ReplyAction="http://tempuri.org/IQuickListenerREST/Check2RESTResponse")]
        CheckupResultREST Check2REST(string agentKey, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQuickListenerREST/Check3REST", ReplyAction="http://tempuri.org/IQuickListenerREST/Check3RESTResponse")]
        CheckupResultREST Check3REST(string agentKey, string requestTag, System.Guid sessionId);
    }
}


namespace Net.Tortevik.DorneDex.Web.Client.Receiver {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Receiver.IReceiver")]
    public interface IReceiver {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReceiver/Get", ReplyAction="http://tempuri.org/IReceiver/GetResponse")]
        DataMessagesPackage Get(string agentKey, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReceiver/GetSimple", ReplyAction="http://tempuri.org/IReceiver/GetSimpleResponse")]
        DataMessagesPackage GetSimple(Net.Tortevik.DorneDex.Messages.Client.Core.MessageRequestPackage request, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReceiver/GetSingle", ReplyAction="http://tempuri.org/IReceiver/GetSingleResponse")]
        DataMessagesPackage GetSingle(Net.Tortevik.DorneDex.Messages.Client.Core.SingleMessageRequestPackage request, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReceiver/GetMulti", ReplyAction="http://tempuri.org/IReceiver/GetMultiResponse")]
        DataMessagesPackage GetMulti(Net.Tortevik.DorneDex.Messages.Client.Core.MultiMessageRequestPackage request, string requestTag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReceiver/Confirm", ReplyAction="http://tempuri.org/IReceiver/ConfirmResponse")]
        void Confirm(string agentKey, long[] messageIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReceiver/GetMessage", ReplyAction="http://tempuri.org/IReceiver/GetMessageResponse")]
        Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage GetMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef messageRef);
    }
}
