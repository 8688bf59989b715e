using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using PRINORA.Channel.Contract.DataContract.Restore;
using Xunit;

namespace Tests.Desktop
{
	/// <summary>The restore page (RestoreJobSettingsControl): a new name in its header, saved as the page's watcher does, over the desktop channel.</summary>
	public class RestorePageNameTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public RestorePageNameTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void ARestoreJobsNewName_IsSavedAndComesBackInANewSession_WithItsItems()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var info = new RestoreJobInfo { RestoreItemInfos = new[] { new RestoreItemInfo { RestoreObjectName = "sales" } } };
			var jobId = _fixture.Channel.RunF(s => s.SaveRestoreJobInfo(null, info)).GetValueOrThrow();
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.LoadJobItemsCommand.Execute();
			jobs.LoadJobSettingsCommand.Execute(jobs.Jobs.Single(x => x.JobId == jobId));
			var job = Assert.IsType<RestoreJobSettingsModel>(jobs.OpenedJob);

			// The header's new name, saved on its change as the page's watcher does; then Save.
			job.JobName = "restore renamed";
			job.SaveJobMetaInfoCommand.Execute();
			job.SaveRestoreJobInfoCommand.Execute();

			var session = new JobItemsModel(_fixture.Channel);
			session.LoadJobItemsCommand.Execute();
			var item = session.Jobs.Single(x => x.JobId == jobId);
			Assert.Equal("restore renamed", item.JobName);
			session.LoadJobSettingsCommand.Execute(item);
			var back = Assert.IsType<RestoreJobSettingsModel>(session.OpenedJob);
			Assert.Equal("restore renamed", back.JobName);
			Assert.Equal("sales", Assert.Single(back.RestoreJobInfo.RestoreItemInfos).RestoreObjectName);
		}
	}
}
