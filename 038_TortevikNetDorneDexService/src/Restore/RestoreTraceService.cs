/*
 * Serves restore-trace calls as one shared WCF instance that may run calls concurrently. Begin and
 * end reports first notify the desktop through the context's callback and then go, with the agent
 * key, to a lazily created RestoreTraceHandler. The queries and pings go only to that handler, the
 * local restore-file calls go to it without the agent key, and the decompress and progress calls
 * go only to the desktop callback.
 */
using System;
using System.ServiceModel;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Tortevik.Net.DorneDex.Service.Context;
using PRINORA.Channel.Contract.DataContract.Enum;
using Log = Net.Tortevik.DorneDex.Log;

namespace Tortevik.Net.DorneDex.Service.Restore
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	internal class RestoreTraceService : IRestoreTrace
	{
		public RestoreTraceService(ServiceContext context)
		{
			_syncRoot = new object();

			Context = context;
		}

		/// <summary>
		/// The desktop is told the restore started before the handler records it, so an exception
		/// from the callback stops the handler call.
		/// </summary>
		public RestoreRunParameters BeginRestore(RestoreBeginInfo beginInfo)
		{
			Context.DesktopCallback.StartRestore(beginInfo.BackupObjectId);

			return Handler.BeginRestore(AgentKey, beginInfo);
		}

		public void TraceRestore(RestoreProgressInfo progressInfo)
		{
			Handler.TraceRestore(AgentKey, progressInfo);
		}

		public void EndRestore(string processId, RestoreEndInfo endInfo)
		{
			// Only a Cancelled status is reported to the desktop as a user cancel; every other
			// status is reported as Success.
			ActionResult actionResult = endInfo.Status == RestoreStatus.Cancelled ? ActionResult.UserCancel : ActionResult.Success;

			Context.DesktopCallback.EndRestore(processId, endInfo.BackupObjectId, actionResult, endInfo.Message);

			Handler.EndRestore(AgentKey, endInfo);
		}

		public RestoreInfo GetInfoByMessage(DataMessageRef messageRef)
		{
			return Handler.GetInfoByMessageId(AgentKey, messageRef);
		}

		public RestoreItemInfo[] GetRestoreItems(RestoreListRequest request)
		{
			return Handler.GetRestoreItems(AgentKey, request);
		}

		public RestoreItemInfo GetRestoreItem(RestoreItemRequest request)
		{
			return Handler.GetRestoreItem(AgentKey, request);
		}

		public void PingRestore(RestorePingInfo info)
		{
			Handler.PingRestore(AgentKey, info);
		}

		public void PrinoraStartDecompress(long backupObjectId)
		{
			Context.DesktopCallback.DecompressStart(backupObjectId);
		}

		public void PrinoraEndDecompress(long backupObjectId)
		{
			Context.DesktopCallback.DecompressEnd(backupObjectId);
		}

		public void PrinoraProgressRestore(long backupObjectId, double progressRestore)
		{
			Context.DesktopCallback.ProgressRestore(backupObjectId, progressRestore);
		}

		public void SaveLocalRestoreFile(LocalRestoreFileInfo fileInfo)
		{
			Handler.SaveLocalRestoreFile(fileInfo);
		}
		
		public void SaveLocalRestoreFiles(LocalRestoreFileInfo[] fileInfos)
		{
			Handler.SaveLocalRestoreFiles(fileInfos);
		}

		public LocalRestoreFileInfo[] LoadLocalRestoreFiles(Log.Routines.LocalRestoreFilesRequest request)
		{
			return Handler.LoadLocalRestoreFiles(request);
		}
		
		public void DeleteLocalRestoreFiles(Log.Routines.LocalRestoreFilesRequest request)
		{
			Handler.DeleteLocalRestoreFiles(request);
		}

		#region Protected Properties

		/// <summary>
		/// Double-checked locking: on the single concurrent instance the lock ensures only one
		/// handler is created, and the volatile field lets later calls see the finished handler
		/// without taking the lock.
		/// </summary>
		protected RestoreTraceHandler Handler
		{
			get
			{
				if (_handler == null)
				{
					lock (_syncRoot)
					{
						if (_handler == null)
							_handler = new RestoreTraceHandler(Context);
					}
				}
				return _handler;
			}
		}

		#endregion

		#region Public Properties

		public ServiceContext Context { get; }

		#endregion

		#region Protected Properties

		/// <summary>
		/// Read from the context on every call, so each call uses the agent key the context holds
		/// at that moment.
		/// </summary>
		protected string AgentKey => Context.AgentIdentificator.AgentKey;

		#endregion
		#region Private Fields

		private volatile RestoreTraceHandler _handler;

		private readonly object _syncRoot;

		#endregion
	}
}
