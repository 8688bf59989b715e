using System;
using System.Threading;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Log.Core;
using Tortevik.Net.DorneDex.Service.Context;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The service's process channel (038 ServiceProcess) as ServiceContext opens it
	/// (StartProcessListener) and closes it at a stop or pause (StopProcessListener): its collector
	/// of the attached processes whose channel is gone.
	/// </summary>
	public class ServiceProcessTests
	{
		// A command line whose channel is gone: the collector's ping finds it disposed.
		private class GoneProcess : ICommandProcess
		{
			public string ProcessId => "gone";
			public ProcessType ProcessType { get; set; } = ProcessType.CliProcess;
			public ProcessAction ProcessAction { get; set; }
			public void Close(ProcessCloseCode code) { }
			public event EventHandler<CloseRequestEventArgs> CloseRequest { add { } remove { } }
			public bool IsClosePending => false;
			public JobId JobId { get; set; }
			public long? MessageId { get; set; }
			public long? LocalBackupId { get; set; }
			public long? BackupId { get; set; }
			public long? BackupObjectId { get; set; }
			public long? DownloadId { get; set; }
			public long? RestoreId { get; set; }
			public void Ping() { throw new ObjectDisposedException("channel"); }
			public void NotifyClientListenerModeChanged(ListenerMode listenerMode) { }
			public DateTime CreatedAt => DateTime.Now;
		}

		// One instance for every case: the collector's worker is kept for all instances, and under
		// Mono a worker's Dispose does not raise Disposed, so the next instance would run this one's loop.
		private static readonly ServiceProcess Service = new ServiceProcess();

		private static bool Within5s(Func<bool> done)
		{
			for (int i = 0; i < 50 && !done(); i++)
				Thread.Sleep(100);
			return done();
		}

		// Asked as UpdateHelper asks it when a process does not answer: the collector scans at once.
		private static bool CollectsAGoneProcess(ServiceProcess service)
		{
			ServiceProcess.Processes["gone"] = new AttachedProcess(new GoneProcess(), ProcessType.CliProcess);
			return Within5s(() =>
			{
				service.CollectDeadProcesses();
				return !ServiceProcess.Processes.ContainsKey("gone");
			});
		}

		[Fact]
		public void ACollectionAsked_RemovesAProcessWhoseChannelIsGone()
		{
			Service.StartProcessListener();
			try
			{
				Assert.True(CollectsAGoneProcess(Service));
			}
			finally
			{
				Service.StopProcessListener();
			}
		}

		// A stop (or pause) ends the collector at once, so a later start runs it again.
		[Fact]
		public void AStoppedListener_EndsAtOnce_AndStartsAgain()
		{
			Service.StartProcessListener();
			Thread.Sleep(500);
			Service.StopProcessListener();
			Assert.True(Within5s(() => !Service.IsProcessListenerStarted));

			Service.StartProcessListener();
			try
			{
				Assert.True(CollectsAGoneProcess(Service));
			}
			finally
			{
				Service.StopProcessListener();
			}
		}

		[Fact]
		public void ADisposedService_EndsItsCollectorAtOnce()
		{
			Service.StartProcessListener();
			Thread.Sleep(500);
			Service.Dispose();
			Assert.True(Within5s(() => !Service.IsProcessListenerStarted));
		}
	}
}
