using System;
using System.Linq;
using System.Threading;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using Tests.MySql;
using Tortevik.SqlServerMeta;
using Xunit;

namespace Tests.Desktop
{
	/// <summary>
	/// The job page over the desktop channel: a schedule saved there is planned at once, and a
	/// saved connection chosen in the connection window is the job's as it was saved.
	/// </summary>
	public class SavedScheduleAndConnectionTests : IClassFixture<DesktopServiceFixture>, IClassFixture<MariaDbServer>
	{
		private readonly DesktopServiceFixture _fixture;
		private readonly MariaDbServer _maria;

		public SavedScheduleAndConnectionTests(DesktopServiceFixture fixture, MariaDbServer maria)
		{
			_fixture = fixture;
			_maria = maria;
		}

		[Fact]
		public void AScheduleSaved_IsPlannedWithoutAReschedule()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.CreateBackupJobCommand.Execute("planned");
			var job = jobs.OpenedJob;
			// As "Schedule this job" saves it (SqlJobScheduleControl): no RescheduleJob.
			job.ScheduleInfo.IsEnabled = true;
			job.ScheduleInfo.StartAt = DateTime.Now.AddHours(1);
			job.ScheduleInfo.SaveScheduleCommand.Execute();

			DateTime? next = null;
			for (var i = 0; i < 10 && next == null; i++)
			{
				jobs.LoadJobItemsCommand.Execute();
				next = jobs.Jobs.Single(x => x.JobId == job.JobId).NextStartTime;
				Thread.Sleep(next == null ? 1000 : 0);
			}
			Assert.NotNull(next);
			Assert.InRange(next.Value - job.ScheduleInfo.StartAt, TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(1));
		}

		[MariaDbFact]
		public void ASavedConnection_ChosenForASecondJob_TestsAndIsLinkedAsSaved()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var saved = _fixture.Channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "MariaDB saved", ServerType = ServerType.MySqlServer,
				HostName = "127.0.0.1", MySqlPort = _maria.Port, UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools })).GetValueOrThrow();
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.CreateBackupJobCommand.Execute("second");
			var job = jobs.OpenedJob;

			// The connection window as JobServerConnectionControl opens it; the saved one chosen in its list.
			var window = new CredentialsModel(null, _fixture.Channel);
			window.LoadCredentialsCommand.Execute();
			window.SelectedCredentialsItem = window.CredentialsCollection.Single(x => x.Id == saved.Id.LocalId);
			var test = new CredentialsTestArgsModel(window.SelectedCredentialsItem);
			window.TestCredentialsCommand.Execute(test);
			Assert.True(test.IsSucces, test.ErrorMessage);
			// Save & OK, then the page's ServerConnectionSelected handler links it.
			window.SaveCredentialsCommand.Execute(window.SelectedCredentialsItem);
			job.JobCredentials.SaveJobCredentialsCommand.Execute(window.SelectedCredentialsItem);

			var linked = (LocalMySqlCredentialsInfo)_fixture.Channel.RunF(s => s.GetJobCredentials(job.JobId.Value)).GetValueOrThrow();
			Assert.Equal(new object[] { saved.Id.LocalId, "127.0.0.1", (uint)_maria.Port, MariaDbServer.User, MariaDbServer.Password },
				new object[] { linked.Id.LocalId, linked.HostName, linked.MySqlPort, linked.UserName, linked.Password });
		}
	}
}
