using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using NLog;
using PRINORA.Channel.Contract.OperationContract;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
	/// <summary>
	/// Keeps the list of desktop apps subscribed to the service's callbacks clean: drops the apps
	/// whose channel is gone or no longer answers a ping, and closes every app (before an update).
	/// </summary>
	public static class NetPipeCleanupHandler
	{
		/// <summary>How long an app may take to answer the ping before it counts as gone.</summary>
		public static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(30);

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Pings every subscribed app at once and removes those whose channel is closed or
		/// faulted, whose ping fails, or that do not answer within <see cref="PingTimeout"/>.
		/// </summary>
		public static void Cleanup(DesktopAppService service)
		{
			if (service == null) throw new ArgumentNullException(nameof(service));
			var contexts = service.DesktopCallbak.OperationContexts;
			var checks = contexts.ToArray().Select(pair => new { pair.Key, pair.Value, Task = Task.Run(() => IsAlive(pair.Value)) }).ToArray();
			foreach (var check in checks)
			{
				bool alive;
				try
				{
					alive = check.Task.Wait(PingTimeout) && check.Task.Result;
				}
				catch (AggregateException e)
				{
					Log.Debug(e, "{0}. Ping failed. Key: \"{1}\".", nameof(Cleanup), check.Key);
					alive = false;
				}
				// Only the same channel is removed: an app that subscribed again meanwhile keeps its new one.
				if (!alive && ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, ICallbackDesktopAppService>>)contexts)
					.Remove(new System.Collections.Generic.KeyValuePair<string, ICallbackDesktopAppService>(check.Key, check.Value)))
				{
					Log.Debug("{0}. The crashed app was removed. Key: \"{1}\".", nameof(Cleanup), check.Key);
				}
			}
		}

		/// <summary>
		/// Asks every subscribed app to close (their processes are killed when they stay) and
		/// empties the list; true when every app was closed.
		/// </summary>
		public static bool CloseAll(DesktopAppService service)
		{
			if (service == null) throw new ArgumentNullException(nameof(service));
			var code = service.DesktopCallbak.Kill(false);
			service.DesktopCallbak.OperationContexts.Clear();
			Log.Debug("{0}. Kill: \"{1}\".", nameof(CloseAll), code);
			return code == 0;
		}

		private static bool IsAlive(ICallbackDesktopAppService callback)
		{
			if (callback is ICommunicationObject channel && (channel.State == CommunicationState.Closed || channel.State == CommunicationState.Faulted || channel.State == CommunicationState.Closing))
				return false;
			try
			{
				callback.Ping();
				return true;
			}
			catch (Exception e)
			{
				Log.Debug(e, "{0}. No answer.", nameof(IsAlive));
				return false;
			}
		}
	}
}
