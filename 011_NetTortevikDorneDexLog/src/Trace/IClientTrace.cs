using System.ServiceModel;
using Net.Tortevik.DorneDex.Messages.Client.Core;

namespace Net.Tortevik.DorneDex.Log.Trace
{
	/// <summary>The trace service message of the client</summary>
	[ServiceContract]
	public interface IClientTrace
	{
        /// <summary>Add log message recorrd from Windows log</summary>
        /// <param name="logRecord">The windows log record</param>
        [OperationContract]
        void Trace(WindowsEventLogRecord logRecord);

        /// <summary>Send message</summary>
        /// <param name="message">The message</param>
        /// <returns>A reference to the sent message</returns>
        [OperationContract]
        DataMessageRef SendMessage(DataMessage message);

        /// <summary>
        /// messageRef is the reference that SendMessage returns.
        /// </summary>
        [OperationContract]
        DataMessage GetMessage(DataMessageRef messageRef);

        /// <summary>
        /// Same reference type as GetMessage. The flag is passed through to the service alongside
        /// it.
        /// </summary>
        [OperationContract]
        MessageCancelResult CancelMessage(DataMessageRef messageRef, bool cancelProcess);

        [OperationContract]
        void SetRequestParameters(RequestParameters requestParameters);
	}
}
