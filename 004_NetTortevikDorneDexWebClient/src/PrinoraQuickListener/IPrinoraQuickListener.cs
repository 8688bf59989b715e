namespace Net.Tortevik.DorneDex.Web.Client.PrinoraQuickListener {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PrinoraQuickListener.IPrinoraQuickListener")]
    public interface IPrinoraQuickListener {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraQuickListener/Pulse", ReplyAction="http://tempuri.org/IPrinoraQuickListener/PulseResponse")]
        void Pulse(System.Guid agent);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinoraQuickListener/Pulse", ReplyAction="http://tempuri.org/IPrinoraQuickListener/PulseResponse")]
        System.Threading.Tasks.Task PulseAsync(System.Guid agent);
    }
}
