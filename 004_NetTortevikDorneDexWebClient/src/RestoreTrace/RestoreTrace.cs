namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RestoreStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Restore")]
    public enum RestoreStatus : byte {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Downloading = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Downloaded = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Uncompressing = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Uncompressed = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Restoring = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Restored = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BeforeRestoreScriptsExecuting = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfterRestoreScriptsExecuting = 10,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RestoreBackupStatus", Namespace="http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql." +
        "Restore")]
    public enum RestoreBackupStatus {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Downloading = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Downloaded = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 3,
    }

    /// <summary>
    /// Клиент к веб-службе трейсинга
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="RestoreTrace.IRestoreTrace")]
    public interface IRestoreTrace {
        
        /// <summary>
        /// Начало работы процесса восстановления
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTrace/BeginRestore", ReplyAction="http://tempuri.org/IRestoreTrace/BeginRestoreResponse")]
        RestoreRunParameters BeginRestore(string agentKey, RestoreBeginInfo beginInfo);
        
        /// <summary>
        /// Отслеживание процесса восстановления
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTrace/TraceRestore", ReplyAction="http://tempuri.org/IRestoreTrace/TraceRestoreResponse")]

        void TraceRestore(string agentKey, RestoreProgressInfo progressInfo);
        
        /// <summary>
        /// Завершение процесса
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTrace/EndRestore", ReplyAction="http://tempuri.org/IRestoreTrace/EndRestoreResponse")]
        void EndRestore(string agentKey, RestoreEndInfo endInfo);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTrace/GetInfoByMessage", ReplyAction="http://tempuri.org/IRestoreTrace/GetInfoByMessageResponse")]
        RestoreInfo GetInfoByMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef messageRef);
        
        /// <summary>
        /// Получить итемы запуска восстановления
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTrace/GetRestoreItems", ReplyAction="http://tempuri.org/IRestoreTrace/GetRestoreItemsResponse")]        
        RestoreItemInfo[] GetRestoreItems(string agentKey, RestoreListRequest request);
        
        /// <summary>
        /// Получить итем запуска восстановления
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTrace/GetRestoreItem", ReplyAction="http://tempuri.org/IRestoreTrace/GetRestoreItemResponse")]        
        RestoreItemInfo GetRestoreItem(string agentKey, RestoreItemRequest request);
        
        /// <summary>
        /// Проверить состоит ли запущенное восстановление
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTrace/PingRestore", ReplyAction="http://tempuri.org/IRestoreTrace/PingRestoreResponse")]
        void PingRestore(string agentKey, RestorePingInfo info);
    }
    
    /// <summary>
    /// Клиент к веб-службе трейсинга
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="RestoreTrace.IRestoreTraceREST")]
    public interface IRestoreTraceREST {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTraceREST/BeginRestoreREST", ReplyAction="http://tempuri.org/IRestoreTraceREST/BeginRestoreRESTResponse")]
        RestoreRunMinREST BeginRestoreREST(string agentKey, RestoreBeginInfo beginInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTraceREST/TraceRestoreREST", ReplyAction="http://tempuri.org/IRestoreTraceREST/TraceRestoreRESTResponse")]
        RestResponseVoid TraceRestoreREST(string agentKey, RestoreProgressInfo progressInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTraceREST/EndRestoreREST", ReplyAction="http://tempuri.org/IRestoreTraceREST/EndRestoreRESTResponse")]
        RestResponseVoid EndRestoreREST(string agentKey, RestoreEndInfo endInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTraceREST/GetInfoByMessageREST", ReplyAction="http://tempuri.org/IRestoreTraceREST/GetInfoByMessageRESTResponse")]
        RestoreRunREST GetInfoByMessageREST(string agentKey, string messageId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTraceREST/GetRestoreItemsREST", ReplyAction="http://tempuri.org/IRestoreTraceREST/GetRestoreItemsRESTResponse")]
        RestoreRunItemsREST GetRestoreItemsREST(string agentKey, RestoreListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTraceREST/GetRestoreItemREST", ReplyAction="http://tempuri.org/IRestoreTraceREST/GetRestoreItemRESTResponse")]
        RestoreRunItemREST GetRestoreItemREST(string agentKey, RestoreItemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRestoreTraceREST/PingRestoreREST", ReplyAction="http://tempuri.org/IRestoreTraceREST/PingRestoreRESTResponse")]
        RestResponseVoid PingRestoreREST(string agentKey, RestorePingInfo info);
    }
}
