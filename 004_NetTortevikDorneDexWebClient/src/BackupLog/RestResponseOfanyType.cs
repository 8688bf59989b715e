namespace Net.Tortevik.DorneDex.Web.Client.BackupLog {
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RestResponseOfanyType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Clien" +
        "t.Contract")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseVoid))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseOfBackupObjectInfobOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseOfJobShortInfo4i7NCj55))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseOfArrayOfBackupObjectInfobOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.RestResponseOfArrayOfBackupInfobOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(long[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.ObjectFileInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.ObjectFileInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectResultInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectResultInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectStatus))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupStatus))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.CleanupInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.BackupObjectType))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.BackupLog.JobShortInfo))]
    public class RestResponseOfanyType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private object DataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorMessageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsSuccessField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object Data {
            get {
                return this.DataField;
            }
            set {
                if ((object.ReferenceEquals(this.DataField, value) != true)) {
                    this.DataField = value;
                    this.RaisePropertyChanged("Data");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage {
            get {
                return this.ErrorMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorMessageField, value) != true)) {
                    this.ErrorMessageField = value;
                    this.RaisePropertyChanged("ErrorMessage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSuccess {
            get {
                return this.IsSuccessField;
            }
            set {
                if ((this.IsSuccessField.Equals(value) != true)) {
                    this.IsSuccessField = value;
                    this.RaisePropertyChanged("IsSuccess");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
