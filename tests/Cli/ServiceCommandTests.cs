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

		// The command line against the service as its program runs it (Service.exe -console): a
		// command that runs in the service subscribes over the process channel (the service reads
		// the process's callback: its id, type, action...); the call goes through, and then 039's
		// signature check throws its own error (a plain Exception, whose hidden text is not decoded
		// here), exit code 1. Run as the service starts it (the program under mono, Main and Run):
		// in the test host the check finds no entry assembly. The other service commands take this
		// same path with other keys (see the README).
		[Fact]
		public void ServiceCommand_ReachesTheRunningService_ThenStopsAtTheSignatureCheck()
		{
			using (var service = new DorneDex.Tests.Service.ServiceConsole().Start())
			{
				var exe = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ServiceCommandTests).Assembly.Location), "DorneDex.Job.Cli.exe");
				var psi = new ProcessStartInfo("mono", $"\"{exe}\" -runJob -jobId 1")
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
				};
				psi.EnvironmentVariables["MONO_IOMAP"] = "all";
				psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_BASE"] = service.PortBase.ToString();
				psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_RANGE"] = "5000";
				using (var cli = Process.Start(psi))
				{
					var output = cli.StandardOutput.ReadToEndAsync();
					var errors = cli.StandardError.ReadToEnd();
					Assert.True(cli.WaitForExit(120000));

					// Not the channel's error (no service: connection refused): the signature check,
					// which runs only once Subscribe has come back from the service.
					Assert.Equal(new Exception().Message, errors.Trim());
					Assert.Equal(1, cli.ExitCode);
					Assert.DoesNotContain("Connection refused", output.Result);
				}
			}
		}

		// A service command's own options are read when it runs (after the subscription): a missing
		// or wrong one is the command's own error.
		[Theory]
		[InlineData("Required argument error: -jobId.", "-runJob")]
		[InlineData("Cast arg error: -runMode, Bogus, RunMode.", "-runJob", "-jobId", "3", "-runMode", "Bogus")]
		[InlineData("Cast arg error: -jobId, x, Int64.", "-runJob", "-jobId", "x")]
		[InlineData("Path not pass: -path.", "-testWorkingDir")]
		public void ServiceCommand_MissingOrWrongOption_IsTheCommandsOwnError(string message, params string[] args)
		{
			Assert.True(ProgramCommon.TryGetProcessAction(args[0], out var command));
			var process = ProgramCommon.CreateCommandProcess(Guid.NewGuid().ToString(), args);
			var error = Assert.Throws<ArgumentException>(() => command.Action(process, args));
			Assert.Equal(message, error.Message);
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
