namespace Net.Tortevik.DorneDex.Web.Client.JobTrace {
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RestResponseOfanyType", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Clien" +
        "t.Contract")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseVoid))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(long[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(string[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfJobRunParametersbOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfJobEndResultbOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOflong))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfArrayOflonguHEDJ7Dj))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfJobPlanViolationsInfobOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfArrayOfBackupItemInfobOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfBackupItemInfobOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfJobBackupResponsebOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfXElementg0J7U6Qr))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfJobBackupLogsResponsebOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfstring))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.RestResponseOfArrayOfValidationEmailResultInfobOqN8xRA))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBeginInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupMode))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobRunParameters))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobLimits))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobEndInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupMailLogInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.FailureMailCondition))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.SmtpInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupSchedulePointInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupSchedulePointInfo2))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupStatus))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobEndResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobEndStatusResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupObjectInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.ObjectFileInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.ObjectFileInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupLogInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupLogParameter[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupLogParameter))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.Severity))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupLogInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupObjectResultInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupObjectStatus))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobPlanViolationsInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupListRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupStatus[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.DateTimeInterval))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupItemInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupItemInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.BackupItemRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogRecord[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogParamRecord[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogParamRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectRecord[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectFileRecord[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectFileRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectResultRecord[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectResultRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogResponse[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectResponse[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectResultResponse[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupObjectResultResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogsRecord))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.JobBackupLogsResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.ValidationEmailResultInfo[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.ValidationEmailResultInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Net.Tortevik.DorneDex.Web.Client.JobTrace.EmailState))]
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
