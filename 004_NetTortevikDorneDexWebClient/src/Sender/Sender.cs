namespace Net.Tortevik.DorneDex.Web.Client.Sender {
    /// <summary>
    /// Клиент к веб-службе отправки сообщений во внешние системы
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Sender.ISender")]
    public interface ISender {
        
        /// <summary>
        /// Отправить сообщение
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISender/SendMessage", ReplyAction="http://tempuri.org/ISender/SendMessageResponse")]
        Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef SendMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage message);
        
        /// <summary>
        /// Отправить группу сообщений
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISender/SendMessages", ReplyAction="http://tempuri.org/ISender/SendMessagesResponse")]
        void SendMessages(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage[] messages);
        
        /// <summary>
        /// Отменить отправку сообщения
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISender/CancelMessage", ReplyAction="http://tempuri.org/ISender/CancelMessageResponse")]
        Net.Tortevik.DorneDex.Messages.Client.Core.MessageCancelResult CancelMessage(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef messageRef, bool cancelProcess);
        
    }
    
    /// <summary>
    /// Клиент к веб-службе отправки сообщений во внешние системы
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Sender.ISenderREST")]
    public interface ISenderREST {
        
        /// <summary>
        /// Отправить сообщение
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISenderREST/SendMessageREST", ReplyAction="http://tempuri.org/ISenderREST/SendMessageRESTResponse")]
        DataMessageRefREST SendMessageREST(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage message);
        
        /// <summary>
        /// Отправить группу сообщений
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISenderREST/SendMessagesREST", ReplyAction="http://tempuri.org/ISenderREST/SendMessagesRESTResponse")]
        RestResponseVoid SendMessagesREST(string agentKey, Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage[] messages);

        /// <summary>
        /// Отменить отправку сообщения
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISenderREST/CancelMessageREST", ReplyAction="http://tempuri.org/ISenderREST/CancelMessageRESTResponse")]
        MessageCancelResultREST CancelMessageREST(string agentKey, string messageId, bool cancelProcess);
    }
}
