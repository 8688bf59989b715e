namespace Net.Tortevik.DorneDex.Web.Client.AccountContent {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AgentRegistrationInfo", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.C" +
        "ontent")]
    public partial class AgentRegistrationInfo : Net.Tortevik.DorneDex.Web.Client.AccountContent.AbstractSignedInfo {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AgentNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentVersion AgentVersionField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Net.Tortevik.DorneDex.Tools.ApplicationType ApplicationTypeField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AgentName {
            get {
                return this.AgentNameField;
            }
            set {
                if ((object.ReferenceEquals(this.AgentNameField, value) != true)) {
                    this.AgentNameField = value;
                    this.RaisePropertyChanged("AgentName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentVersion AgentVersion {
            get {
                return this.AgentVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.AgentVersionField, value) != true)) {
                    this.AgentVersionField = value;
                    this.RaisePropertyChanged("AgentVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Net.Tortevik.DorneDex.Tools.ApplicationType ApplicationType {
            get {
                return this.ApplicationTypeField;
            }
            set {
                if ((this.ApplicationTypeField.Equals(value) != true)) {
                    this.ApplicationTypeField = value;
                    this.RaisePropertyChanged("ApplicationType");
                }
            }
        }
    }
}
