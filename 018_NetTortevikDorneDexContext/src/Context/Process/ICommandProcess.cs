/*
 * Declares the callback contract the service process invokes on a connected command process. It
 * exposes the process identity, the job and backup identifiers it works on, and close and ping
 * operations. Each property accessor is its own request-reply operation, so every remote get or
 * set is a round trip. Only the listener-mode notification is one-way.
 */
using System;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Core;
namespace Net.Tortevik.DorneDex.Context.Context.Process
{
	public interface ICommandProcess
	{
		string ProcessId
		{
			[OperationContract(IsOneWay = false)]
			get;
		}

		ProcessType ProcessType
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		ProcessAction ProcessAction
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		/// <summary>
		/// Request-reply, so the caller waits until the command process returns from handling the
		/// close code.
		/// </summary>
		[OperationContract(IsOneWay = false)]
		void Close(ProcessCloseCode code);

		/// <summary>
		/// The event carries no OperationContract, so it cannot be invoked through the channel.
		/// </summary>
		event EventHandler<CloseRequestEventArgs> CloseRequest;

		bool IsClosePending
		{
			[OperationContract(IsOneWay = false)]
			get;
		}

		JobId JobId
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		long? MessageId
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		long? LocalBackupId
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		long? BackupId
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		long? BackupObjectId
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		long? DownloadId
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		long? RestoreId
		{
			[OperationContract(IsOneWay = false)]
			get;
			[OperationContract(IsOneWay = false)]
			set;
		}

		[OperationContract(IsOneWay = false)]
		void Ping();

		/// <summary>
		/// One-way: the caller neither waits nor receives a fault back.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void NotifyClientListenerModeChanged(ListenerMode listenerMode);

		DateTime CreatedAt
		{
			[OperationContract(IsOneWay = false)]
			get;
		}
	}
}
