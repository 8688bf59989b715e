namespace Net.Tortevik.DorneDex.Web.Client.AccountContent {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WinEventLogEntryType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
    public enum WinEventLogEntryType : byte {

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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrinoraSubscriptionFeatureState", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.S" +
        "bf.License.SubscriptionFeature")]
    public enum PrinoraSubscriptionFeatureState : byte {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Allow = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenOnUi = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenAll = 3,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateMode", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.U" +
        "pdate")]
    public enum UpdateMode : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Auto = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Manually = 1,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrinoraSubscriptionFeatureBehavior", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.S" +
        "bf.License.SubscriptionFeature")]
    public enum PrinoraSubscriptionFeatureBehavior : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Allow = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenContinue = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenNoDisplay = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenStop = 5,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.S" +
        "bf.License")]
    public enum LicenseType : byte {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Free = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Lite = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Standart = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Proffesional = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Trial = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProfessionalOneDb = 5,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AccountContent.IAccountContentREST")]
    public interface IAccountContentREST {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/RegisterAgentREST", ReplyAction="http://tempuri.org/IAccountContentREST/RegisterAgentRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST RegisterAgentREST(string secretKey, string agentName, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentVersion agentVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/RegisterAgent2REST", ReplyAction="http://tempuri.org/IAccountContentREST/RegisterAgent2RESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST RegisterAgent2REST(string secretKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.RegisterAgentRequestDto requestInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/UpdateAgentSettingsREST", ReplyAction="http://tempuri.org/IAccountContentREST/UpdateAgentSettingsRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid UpdateAgentSettingsREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentSettings settings);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/UpdateAgentSettings2REST", ReplyAction="http://tempuri.org/IAccountContentREST/UpdateAgentSettings2RESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST UpdateAgentSettings2REST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentSettings settings);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST GetREST(string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetShortREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetShortRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentShortInfoREST GetShortREST(string agentKey, int agentId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetExREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetExRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentInfoREST GetExREST(string secretKey, string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/RemoveAgentREST", ReplyAction="http://tempuri.org/IAccountContentREST/RemoveAgentRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid RemoveAgentREST(int agentId, string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/UpdateAgentREST", ReplyAction="http://tempuri.org/IAccountContentREST/UpdateAgentRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid UpdateAgentREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentVersion agentVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetIsActiveREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetIsActiveRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseBool GetIsActiveREST(string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/SetIsActiveREST", ReplyAction="http://tempuri.org/IAccountContentREST/SetIsActiveRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid SetIsActiveREST(string agentKey, bool isActive);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetProfileREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetProfileRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentProfileREST GetProfileREST(string agentKey, int localVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetFeaturesREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetFeaturesRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.FeatureInfosREST GetFeaturesREST(string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetPrivateLabelREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetPrivateLabelRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.PrivateLabelInfoREST GetPrivateLabelREST(string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/UpdateAgentConnectionREST", ReplyAction="http://tempuri.org/IAccountContentREST/UpdateAgentConnectionRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.RestResponseVoid UpdateAgentConnectionREST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentConnectionInfo connectionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/GetPlanREST", ReplyAction="http://tempuri.org/IAccountContentREST/GetPlanRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.PlanInfoREST GetPlanREST(string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/CheckUpdateStatusREST", ReplyAction="http://tempuri.org/IAccountContentREST/CheckUpdateStatusRESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.CheckUpdateResultREST CheckUpdateStatusREST(string agentKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAccountContentREST/CheckUpdateStatus2REST", ReplyAction="http://tempuri.org/IAccountContentREST/CheckUpdateStatus2RESTResponse")]
        Net.Tortevik.DorneDex.Web.Client.AccountContent.CheckUpdateResultREST CheckUpdateStatus2REST(string agentKey, Net.Tortevik.DorneDex.Web.Client.AccountContent.CheckUpdateRequestInfo requestInfo);
    }
}
