namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAds {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PRINORAAds.IAds")]
    public interface IAds {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAds/GetAds", ReplyAction="http://tempuri.org/IAds/GetAdsResponse")]
        AdsInfo GetAds(AgentKeyInfo agentKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAds/GetAdsXaml", ReplyAction="http://tempuri.org/IAds/GetAdsXamlResponse")]
        AdsInfo GetAdsXaml(AgentKeyInfo agentKey);
    }
}
