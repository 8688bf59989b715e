namespace Net.Tortevik.DorneDex.Web.Client.ClientTrace {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WinEventLogEntryType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.C" +
        "ontent")]
    public enum WinEventLogEntryType : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Information = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessAudit = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailureAudit = 5,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ClientTrace.IClientTrace")]
    public interface IClientTrace {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientTrace/TraceEvent", ReplyAction="http://tempuri.org/IClientTrace/TraceEventResponse")]
        void TraceEvent(string agentKey, Net.Tortevik.DorneDex.Web.Client.ClientTrace.WinEventLogRecord logRecord);
    }
}
