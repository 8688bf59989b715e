/*
 * Defines the session-based contract that command processes call to subscribe, unsubscribe and
 * ping by process id, while the service calls back through ICommandProcess.
 */
using System.ServiceModel;
using Net.Tortevik.DorneDex.Log.Core;
namespace Net.Tortevik.DorneDex.Context.Context.Process
{
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICommandProcess))]
	public interface IServiceProcess
	{
		[OperationContract(IsOneWay = true)]
		void Subscribe(string processId);

		[OperationContract(IsOneWay = true)]
		void Unsubscribe(string processId);

		[OperationContract(IsOneWay = true)]
		void Ping(string processId);

		/// <summary>
		/// Request-reply, unlike the three one-way calls above, so the caller blocks until the
		/// service replies.
		/// </summary>
		[OperationContract]
		void CloseAllProcesses(ProcessCloseCode code, ProcessType[] processTypes);

		[OperationContract]
		bool BackupProcessExists(long localBackupId);
	}
}
