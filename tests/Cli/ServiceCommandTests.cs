using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Cli;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Xunit;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Tests.Cli
{
	// A command that runs in the service: the command line subscribes to the service's process
	// channel (a host opened as ServiceContext opens it), and the call goes through; then 039's
	// check of the vendor's code signature (UsingF/UsingA/Invoke) stops the run with its error.
	[Collection("ProcessService")]
	public class ServiceCommandTests
	{
		public ServiceCommandTests()
		{
			global::Tests.LocalPorts.UseFreshPorts();
		}

		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
		private class ServiceProcessProbe : IServiceProcess
		{
			public string SubscribedId;
			public ICommandProcess Callback;
			public bool Unsubscribed;
			public readonly ManualResetEventSlim Subscribed = new ManualResetEventSlim();

			public void Subscribe(string processId)
			{
				// As ServiceProcess keeps it (its calls back would race the command line's end here).
				SubscribedId = processId;
				Callback = OperationContext.Current.GetCallbackChannel<ICommandProcess>();
				Subscribed.Set();
			}

			public void Unsubscribe(string processId) { Unsubscribed = true; }
			public void Ping(string processId) { }
			public void CloseAllProcesses(ProcessCloseCode code, ProcessType[] processTypes) { }
			public bool BackupProcessExists(long localBackupId) { return false; }
		}

		// The process service as ServiceContext opens it.
		private static ServiceHost OpenHost(ServiceProcessProbe service)
		{
			var info = ProductProvider.CommunicationInfo;
			var host = new ServiceHost(service, new Uri(info.ServiceProcessLocation));
			host.AddServiceEndpoint(typeof(IServiceProcess), BindingDefs.DefaultNamedPipeBinding, info.ServiceProcessEndpoint);
			host.Open();
			return host;
		}

		[Theory]
		[InlineData("-testWorkingDir", "-path")]
		[InlineData("-writeSqlEnvironmentInfo", "-databases")]
		[InlineData("-configuration", "-keepLogLocal")]
		[InlineData("-downloadDatabaseBackup", "-backupObjectId", "7")]
		[InlineData("-downloadFolderBackup", "-backupObjectId", "8", "-keepLocal")]
		public void ServiceCommand_SubscribesToTheService_ThenStopsAtTheSignatureCheck(params string[] args)
		{
			var service = new ServiceProcessProbe();
			var host = OpenHost(service);
			Environment.ExitCode = 0;
			var processId = Guid.NewGuid().ToString();
			try
			{
				var error = Assert.ThrowsAny<Exception>(() => Program.Run(args, true, processId));

				Assert.True(service.Subscribed.Wait(TimeSpan.FromSeconds(20)));
				Assert.Equal(processId, service.SubscribedId);
				Assert.NotNull(service.Callback);
				// The check throws after Subscribe, before the command and its Unsubscribe.
				Assert.False(service.Unsubscribed);
				Assert.IsNotType<CommunicationException>(error);
				Assert.Equal(1, Environment.ExitCode);
			}
			finally
			{
				Environment.ExitCode = 0;
				host.Abort();
			}
		}

		// A call that closes the duplex channel when done (UsingA): the call goes through; Mono's
		// duplex proxy can't close (it would wait out the 2:30 close timeout, and a minute more on
		// Dispose), so the NetPipe stand-in ends each close at once with that timeout error,
		// which WcfExtensions reports as WcfTimeoutException before its signature check.
		[Fact]
		public void UsingA_OverTheProcessChannel_EndsAtOnceWithTheCloseTimeout()
		{
			var service = new ServiceProcessProbe();
			var host = OpenHost(service);
			var processId = Guid.NewGuid().ToString();
			try
			{
				var process = ProgramCommon.CreateCommandProcess(processId, new string[0]);
				var watch = Stopwatch.StartNew();
				var error = Assert.ThrowsAny<Exception>(() => Net.Tortevik.DorneDex.Context.Communication.LocalChannels.CreateServiceProcessFactory(process).UsingA(x => x.Subscribe(processId), false));

				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), watch.Elapsed.ToString());
				Assert.True(service.Subscribed.Wait(TimeSpan.FromSeconds(20)));
				Assert.IsType<WcfTimeoutException>(error);
				Assert.IsType<TimeoutException>(error.InnerException);
			}
			finally
			{
				host.Abort();
			}
		}
	}
}
