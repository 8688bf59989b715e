using System;
using System.ServiceModel;
using System.Threading;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Communication;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Xunit;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using LocalChannels = Net.Tortevik.DorneDex.Context.Communication.LocalChannels;

namespace Tests.Provider
{
	// Opens the process service's address, as tests/Cli do.
	[Collection("ProcessService")]
	public class LocalChannelTests
	{
		public LocalChannelTests()
		{
			// Fresh ports for each test keep the address opened below from clashing with one
			// another test still holds.
			global::Tests.LocalPorts.UseFreshPorts();
		}

		/// <summary>
		/// Single makes the host use this very object, so the test can read its fields. Multiple
		/// lets Subscribe call back while the client's call is still open.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
		private class ServiceProcessProbe : IServiceProcess
		{
			public string CallbackProcessId;

			public readonly ManualResetEventSlim Subscribed = new ManualResetEventSlim();

			// As the service's ServiceProcess does: takes the callback channel and asks it.
			public void Subscribe(string processId)
			{
				// This callback runs inside Subscribe, so Subscribe returns only if the client
				// answers callbacks during its own call.
				CallbackProcessId = OperationContext.Current.GetCallbackChannel<ICommandProcess>().ProcessId;
				Subscribed.Set();
			}

			public void Unsubscribe(string processId) { }
			public void Ping(string processId) { }
			public void CloseAllProcesses(ProcessCloseCode code, ProcessType[] processTypes) { }
			public bool BackupProcessExists(long localBackupId) { return false; }
		}

		/// <summary>
		/// With no synchronization context, the callback is not queued behind the test thread,
		/// which is blocked in Subscribe.
		/// </summary>
		[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
		private class CommandProcessProbe : ICommandProcess
		{
			public string ProcessId { get; } = "cli-" + Guid.NewGuid().ToString("N");
			public ProcessType ProcessType { get; set; }
			public ProcessAction ProcessAction { get; set; }
			public void Close(ProcessCloseCode code) { }
			public event EventHandler<CloseRequestEventArgs> CloseRequest { add { } remove { } }
			public bool IsClosePending { get { return false; } }
			public JobId JobId { get; set; }
			public long? MessageId { get; set; }
			public long? LocalBackupId { get; set; }
			public long? BackupId { get; set; }
			public long? BackupObjectId { get; set; }
			public long? DownloadId { get; set; }
			public long? RestoreId { get; set; }
			public void Ping() { }
			public void NotifyClientListenerModeChanged(ListenerMode listenerMode) { }
			public DateTime CreatedAt { get; } = DateTime.Now;
		}

		[Fact]
		public void ServiceProcessChannel_ReachesTheServiceHost_AndTheCallbackComesBack()
		{
			var communicationInfo = ProductProvider.CommunicationInfo;
			var service = new ServiceProcessProbe();
			// Opened as ServiceContext.OpenProcessService opens it.
			var host = new ServiceHost(service, new Uri(communicationInfo.ServiceProcessLocation));
			host.AddServiceEndpoint(typeof(IServiceProcess), BindingDefs.DefaultNamedPipeBinding, communicationInfo.ServiceProcessEndpoint);
			host.Open();
			try
			{
				var commandProcess = new CommandProcessProbe();
				DuplexChannelFactory<IServiceProcess> factory = Net.Tortevik.DorneDex.Context.Communication.LocalChannels.CreateServiceProcessFactory(commandProcess);
				IServiceProcess channel = factory.CreateChannel();
				channel.Subscribe(commandProcess.ProcessId);

				// The wait is bounded at 20 seconds; false means the call never reached the host.
				Assert.True(service.Subscribed.Wait(TimeSpan.FromSeconds(20)));
				// The id read through the callback channel must be this probe's own, which shows
				// the callback came back to this client.
				Assert.Equal(commandProcess.ProcessId, service.CallbackProcessId);
				// Mono's duplex client channel never ends its receive loop on Close (it waits out
				// the close timeout), so the test aborts it.
				((IClientChannel)channel).Abort();
				factory.Abort();
			}
			finally
			{
				host.Close();
			}
		}
	}
}
