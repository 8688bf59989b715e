namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.D" +
        "ownload")]
    public enum DownloadStatus : byte {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InProgress = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Completed = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Canceled = 4,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DownloadTrace.IDownloadTrace")]
    public interface IDownloadTrace {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTrace/BeginDownload", ReplyAction="http://tempuri.org/IDownloadTrace/BeginDownloadResponse")]
        Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadRunParameters BeginDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadBeginInfo beginInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTrace/EndDownload", ReplyAction="http://tempuri.org/IDownloadTrace/EndDownloadResponse")]
        void EndDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadEndInfo endInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTrace/BeginFileDownload", ReplyAction="http://tempuri.org/IDownloadTrace/BeginFileDownloadResponse")]
        Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileRunParameters BeginFileDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileBeginInfo beginInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTrace/TraceDownload", ReplyAction="http://tempuri.org/IDownloadTrace/TraceDownloadResponse")]
        void TraceDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadProgressInfo progressInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTrace/EndFileDownload", ReplyAction="http://tempuri.org/IDownloadTrace/EndFileDownloadResponse")]
        void EndFileDownload(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileEndInfo endInfo);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DownloadTrace.IDownloadTraceREST")]
    public interface IDownloadTraceREST {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTraceREST/BeginDownloadREST", ReplyAction="http://tempuri.org/IDownloadTraceREST/BeginDownloadRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadRunMinREST BeginDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadBeginInfo beginInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTraceREST/EndDownloadREST", ReplyAction="http://tempuri.org/IDownloadTraceREST/EndDownloadRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.DownloadTrace.RestResponseVoid EndDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadEndInfo endInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTraceREST/BeginFileDownloadREST", ReplyAction="http://tempuri.org/IDownloadTraceREST/BeginFileDownloadRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadRunFileREST BeginFileDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileBeginInfo beginInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTraceREST/TraceDownloadREST", ReplyAction="http://tempuri.org/IDownloadTraceREST/TraceDownloadRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.DownloadTrace.RestResponseVoid TraceDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadProgressInfo progressInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownloadTraceREST/EndFileDownloadREST", ReplyAction="http://tempuri.org/IDownloadTraceREST/EndFileDownloadRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.DownloadTrace.RestResponseVoid EndFileDownloadREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.DownloadTrace.DownloadFileEndInfo endInfo);
    }
}
