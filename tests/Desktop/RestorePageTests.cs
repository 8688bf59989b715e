/*
 * Checks that a restore job keeps its linked connection, new name and restore item when saved
 * through the page's models, and that a run then uses that connection. The job is first saved over
 * the shared fixture's desktop channel, then opened, edited and saved through a JobItemsModel. A
 * second JobItemsModel reloads it, so the checks read what the service stored. The fixture's
 * WaitOnline has to pass before any channel call.
 */
using System;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Restore;
using Xunit;
using RestoreJobInfo = PRINORA.Channel.Contract.DataContract.Restore.RestoreJobInfo;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tests.Desktop
{
	/// <summary>The restore page (RestoreJobSettingsControl) as its markup's handlers call the models, over the desktop channel.</summary>
	public class RestorePageTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public RestorePageTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void ARestoreJobsChosenConnectionAndNewName_AreSavedAndShownInANewSession_AndItsRunGoesToThatServer()
		{
			// Fails with the service console's output as its message if the channel gives no ping
			// answer within the fixture's 60 one-second tries.
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			// A null id saves a new job and returns its id; the single item named "shop" is the
			// one checked after reloading.
			var jobId = _fixture.Channel.RunF(s => s.SaveRestoreJobInfo(null, new RestoreJobInfo { RestoreOpperationType = RestoreOperationType.ByDestination,
				RestoreItemInfos = new[] { new RestoreItemInfo { RestoreObjectName = "shop", TimeStamp = DateTime.UtcNow } } })).GetValueOrThrow();
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			var job = Assert.IsType<RestoreJobSettingsModel>(jobs.OpenedJob);

			// "Connect to server...": the connection window saves a connection, the page's ServerConnectionSelected links it;
			// the header's new name is saved on its change as the page's watcher does; then Save.
			var connection = _fixture.Channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo { Name = "restore server", ServerType = ServerType.MySqlServer,
				HostName = "127.0.0.1", MySqlPort = (ushort)LocalPorts.FreePort(), UserName = "u" })).GetValueOrThrow();
			((IWithJobCredentials)job).JobCredentials.SaveJobCredentialsCommand.Execute(CredentialsItemModel.FromContract(connection));
			job.JobName = "restore renamed";
			job.SaveJobMetaInfoCommand.Execute();
			job.SaveRestoreJobInfoCommand.Execute();

			// A fresh model, so each value below comes back over the channel rather than from the
			// first model's objects.
			var session = new JobItemsModel(_fixture.Channel);
			session.LoadJobItemsCommand.Execute();
			session.LoadJobSettingsCommand.Execute(session.Jobs.Single(x => x.JobId == jobId));
			var page = Assert.IsType<RestoreJobSettingsModel>(session.OpenedJob);
			// Comparing arrays reports all four values together on a mismatch; the credentials' id
			// is the saved connection's local id.
			Assert.Equal(new object[] { "restore renamed", connection.Id.LocalId, "restore server", ServerType.MySqlServer },
				new object[] { page.JobName, page.JobCredentials.Id, page.JobCredentials.Name, page.JobCredentials.ServerType?.Value });
			Assert.Equal("shop", Assert.Single(page.RestoreJobInfo.RestoreItemInfos).RestoreObjectName);
			var run = _fixture.Service.RunCommandLine("-runJob", "-jobId", jobId.ToString());
			// run.Item2 holds the run's output, which must show the linked connection was found
			// and a connection was tried.
			Assert.DoesNotContain("Job credentials not found", run.Item2);
			Assert.True(run.Item2.Contains("Connecting to DBMS"), run.Item2);
		}
	}
}
