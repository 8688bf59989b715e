namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WinEventLogEntryType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Content")]
    public enum WinEventLogEntryType : byte {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Information = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessAudit = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailureAudit = 5,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Prinora.License")]
    public enum LicenseType : byte {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Free = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Lite = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Standart = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Proffesional = 3,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Trial = 4,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProfessionalOneDb = 5,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrinoraApplicationStage", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Prinora.License")]
    public enum PrinoraApplicationStage {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Alpha = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Beta = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Release = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrinoraSubscriptionFeatureBehavior", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Prinora.License.SubscriptionFeature")]
    public enum PrinoraSubscriptionFeatureBehavior {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Allow = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenContinue = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenNoDisplay = 4,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenStop = 5,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrinoraSubscriptionFeatureState", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Prinora.License.SubscriptionFeature")]
    public enum PrinoraSubscriptionFeatureState : byte {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Allow = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenOnUi = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForbiddenAll = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmailState", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Backup")]
    public enum EmailState : byte {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unsubscribed = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadEmail = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmailType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Content")]
    public enum EmailType : short {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TestEmail = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JobReport = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SqlDown = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JobRunsTooLong = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SendEmailListStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Common")]
    public enum SendEmailListStatus  {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unsubscribed = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BlackList = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disabled = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmailAddressValidationFailedHard = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SendClientValidationFailedHard = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SendClientTooMuchLetters = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SendingGatewayLimitationFailed = 8,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PRINORAAccount.IPrinoraAccount")]
    public interface IPrinoraAccount {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/RegisterAnonymousAgent", ReplyAction="http://tempuri.org/IPrinoraAccount/RegisterAnonymousAgentResponse")]
        AgentInfo RegisterAnonymousAgent(AgentRegistrationInfo agentRegistrationInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/RegisterAgent", ReplyAction="http://tempuri.org/IPrinoraAccount/RegisterAgentResponse")]
        AgentInfo RegisterAgent(AgentRegistrationInfo agentRegistrationInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/SendEmail", ReplyAction="http://tempuri.org/IPrinoraAccount/SendEmailResponse")]
        ResponseInfo SendEmail(EmailInfo emailInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/SendEmailList", ReplyAction="http://tempuri.org/IPrinoraAccount/SendEmailListResponse")]
        SendEmailListResponseInfo[] SendEmailList(SendEmailListInfo emailInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/ValidateEmails", ReplyAction="http://tempuri.org/IPrinoraAccount/ValidateEmailsResponse")]
        ValidationEmailResultInfo[] ValidateEmails(System.Guid installationId, string[] emailAddress);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/GetAgentPermission", ReplyAction="http://tempuri.org/IPrinoraAccount/GetAgentPermissionResponse")]
        AgentPermissionDataInfo GetAgentPermission(System.Guid installationId);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/GetAgentPermissions", ReplyAction="http://tempuri.org/IPrinoraAccount/GetAgentPermissionsResponse")]
        AgentPermissionDataInfo GetAgentPermissions(AgentPermissionRequestDataInfo dataInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/ActivateLicenseKey", ReplyAction="http://tempuri.org/IPrinoraAccount/ActivateLicenseKeyResponse")]
        LicenseResponseDataInfo ActivateLicenseKey(LicenseRequestDataInfo licenseRequestDataInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/RemoveLicenseKey", ReplyAction="http://tempuri.org/IPrinoraAccount/RemoveLicenseKeyResponse")]
        LicenseResponseDataInfo RemoveLicenseKey(LicenseRequestDataInfo licenseRequestDataInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/GetLicense", ReplyAction="http://tempuri.org/IPrinoraAccount/GetLicenseResponse")]
        LicenseResponseDataInfo GetLicense(GetLicenseRequestDataInfo clientInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/GetUpdateInfo", ReplyAction="http://tempuri.org/IPrinoraAccount/GetUpdateInfoResponse")]
        CheckUpdateInfo GetUpdateInfo(CheckUpdateRequestInfo baseSignedInfo);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/Uninstall", ReplyAction="http://tempuri.org/IPrinoraAccount/UninstallResponse")]
        void Uninstall(BaseSignedInfo baseSignedInfo);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/SendLogToDevelopers", ReplyAction="http://tempuri.org/IPrinoraAccount/SendLogToDevelopersResponse")]
        void SendLogToDevelopers(AdvancedLogDto advancedLogDto);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/SaveAgentSettings", ReplyAction="http://tempuri.org/IPrinoraAccount/SaveAgentSettingsResponse")]
        void SaveAgentSettings(PrinoraAgentSettingsDto dto);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraAccount/UploadConfigurationFeature", ReplyAction="http://tempuri.org/IPrinoraAccount/UploadConfigurationFeatureResponse")]
        void UploadConfigurationFeature(PrinoraConfigurationFeatureDto dto);
    }
}
