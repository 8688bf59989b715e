using System;
using System.Linq;
using System.Threading;
using DorneDex.Stubs.WebService;
using DorneDex.Tests.Service;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.Service;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using PRINORA.Channel.Contract.DataContract;
using Xunit;

namespace Tests.Desktop
{
	/// <summary>
	/// The service (Service.exe -console, behind the signature check) as the desktop app reaches it:
	/// its desktop channel, subscribed first, called as the app's models call it.
	/// </summary>
	public sealed class DesktopServiceFixture : IDisposable
	{
		private readonly string _portBase = Environment.GetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE");
		private readonly string _portRange = Environment.GetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE");
		private readonly IDisposable _behind;
		private readonly WebServiceStandIn _web = new WebServiceStandIn().Start();

		public DesktopServiceFixture()
		{
			// With the web service's stand-in, as the service runs here (it saves connections and jobs there too).
			Service = new ServiceConsole(_web.BaseAddress.TrimEnd('/'), behind: true).Start();
			_behind = DorneDex.Tests.Behind.PassSignatureCheck(typeof(WcfExtensions).Assembly);
			Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", Service.PortBase.ToString());
			Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", "5000");
			Channel = new DesktopChannelHandler(new DesktopAppServiceCallback(Guid.NewGuid().ToString("N")));
		}

		public ServiceConsole Service { get; }

		public DesktopChannelHandler Channel { get; }

		/// <summary>The app's online check until the service's context opens the desktop channel.</summary>
		public bool WaitOnline()
		{
			for (var i = 0; i < 60; i++)
			{
				if (ServiceHandler.PingService(Channel))
					return true;
				Thread.Sleep(1000);
			}
			return false;
		}

		public void Dispose()
		{
			Channel.Dispose();
			_behind.Dispose();
			try
			{
				Service.Stop();
			}
			finally
			{
				// A service that did not stop is ended, so that it outlives no test of another class.
				Service.Dispose();
				_web.Dispose();
				Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", _portBase);
				Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", _portRange);
			}
		}
	}

	public class DesktopServiceTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public DesktopServiceTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void TheMainWindowFindsTheServiceOnline_AndNoServiceOffline()
		{
			using (var nobody = new DesktopChannelHandler(new DesktopAppServiceCallback("nobody"), "net.pipe://localhost/Nobody/DesktopChannel/None"))
			{
				Assert.False(ServiceHandler.PingService(nobody));
			}
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
		}

		[Fact]
		public void ADailyPlan_StartsNextTheNextDay()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.CreateBackupJobCommand.Execute("daily");
			var jobId = jobs.OpenedJob.JobId;
			var schedule = ScheduleInfoModel.FromContract(jobId, null, _fixture.Channel);
			schedule.IsEnabled = true;
			schedule.StartAt = DateTime.Now.AddMinutes(-1);
			Assert.Equal(TimeSpan.FromDays(1), schedule.BackupInfos[BackupType.Full].Interval);
			schedule.SaveScheduleCommand.Execute();
			schedule.RescheduleCommand.Execute();

			DateTime? next = null;
			for (var i = 0; i < 20 && next == null; i++)
			{
				Thread.Sleep(1000);
				jobs.LoadJobItemsCommand.Execute();
				next = jobs.Jobs.Single(x => x.JobId == jobId).NextStartTime;
			}
			Assert.NotNull(next);
			Assert.InRange(next.Value - schedule.StartAt, TimeSpan.FromDays(1) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(1) + TimeSpan.FromMinutes(1));
		}
	}
}
