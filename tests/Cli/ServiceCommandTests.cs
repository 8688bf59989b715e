using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Cli;
using Net.Tortevik.DorneDex.Log.Core;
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

		[Theory]
		[InlineData("-testWorkingDir", "-path")]
		[InlineData("-writeSqlEnvironmentInfo", "-databases")]
		[InlineData("-configuration", "-keepLogLocal")]
		[InlineData("-downloadDatabaseBackup", "-backupObjectId", "7")]
		[InlineData("-downloadFolderBackup", "-backupObjectId", "8", "-keepLocal")]
		public void ServiceCommand_SubscribesToTheService_ThenStopsAtTheSignatureCheck(params string[] args)
		{
			var info = ProductProvider.CommunicationInfo;
			var service = new ServiceProcessProbe();
			var host = new ServiceHost(service, new Uri(info.ServiceProcessLocation));
			host.AddServiceEndpoint(typeof(IServiceProcess), BindingDefs.DefaultNamedPipeBinding, info.ServiceProcessEndpoint);
			host.Open();
			Environment.ExitCode = 0;
			var processId = Guid.NewGuid().ToString();
			try
			{
				var watch = Stopwatch.StartNew();
				var error = Assert.ThrowsAny<Exception>(() => Program.Run(args, true, processId));

				Assert.True(service.Subscribed.Wait(TimeSpan.FromSeconds(20)));
				Assert.Equal(processId, service.SubscribedId);
				Assert.NotNull(service.Callback);
				// The check throws after Subscribe, before the command and its Unsubscribe.
				Assert.False(service.Unsubscribed);
				Assert.IsNotType<CommunicationException>(error);
				Assert.Equal(1, Environment.ExitCode);
				// The channel closes at once (see the NetPipe stand-in), not after Mono's close timeout.
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), watch.Elapsed.ToString());
			}
			finally
			{
				Environment.ExitCode = 0;
				host.Abort();
			}
		}
	}
}
