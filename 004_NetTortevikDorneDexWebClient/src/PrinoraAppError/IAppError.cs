namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PrinoraAppError.IAppError")]
    public interface IAppError {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppError/TraceError", ReplyAction="http://tempuri.org/IAppError/TraceErrorResponse")]
        NlogConfigurationDataInfo TraceError(System.Guid installationId, AppErrorDataInfo errorDataInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppError/TraceAppError", ReplyAction="http://tempuri.org/IAppError/TraceAppErrorResponse")]
        TraceAppErrorResponseDto TraceAppError(AppErrorDto errorDataInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppError/TraceJobError", ReplyAction="http://tempuri.org/IAppError/TraceJobErrorResponse")]
        TraceJobErrorResponseDto TraceJobError(JobErrorDto errorDataInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppError/SyncErrorState", ReplyAction="http://tempuri.org/IAppError/SyncErrorStateResponse")]
        ErrorSyncResponseDto SyncErrorState(ErrorSyncDto errorHashSyncDtos);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppError/GetLogConfiguration", ReplyAction="http://tempuri.org/IAppError/GetLogConfigurationResponse")]
        NlogConfigurationDataInfo GetLogConfiguration(System.Guid installationId);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppError/UploadNlog", ReplyAction="http://tempuri.org/IAppError/UploadNlogResponse")]
        NlogConfigurationDataInfo UploadNlog(System.Guid guid, LogInfo logInfo);
    }
}
