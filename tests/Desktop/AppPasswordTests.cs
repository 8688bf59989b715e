using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.AppOptions;
using Net.Tortevik.PRINORA.Context.Model.Job;
using PRINORA.Channel.Contract.DataContract.Enum;
using Xunit;

namespace Tests.Desktop
{
	/// <summary>The app's password as the options window saves it and as a new session's job list (EnterAppPasswordControl) meets it.</summary>
	public class AppPasswordTests : IClassFixture<DesktopServiceFixture>
	{
		private readonly DesktopServiceFixture _fixture;

		public AppPasswordTests(DesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void TheOptionsPassword_RefusesAWrongOne_AcceptsTheRightOne_AndOffLetsIn()
		{
			Assert.True(_fixture.WaitOnline(), _fixture.Service.Output);
			var jobs = new JobItemsModel(_fixture.Channel);
			jobs.CreateBackupJobCommand.Execute("protected");
			try
			{
				SaveOptions(true, "s3cret");
				var back = new AppOptionsModel(_fixture.Channel);
				back.GetAppOptionsCommand.Execute();
				Assert.True(back.IsAppPasswordEnabled);
				Assert.Equal("s3cret", back.AppPassword.ToPlainString());

				// A new session: no password yet, then a wrong one, then the right one.
				Assert.Equal(ResponseCode.MissingPassword, Load(jobs, null));
				Assert.Empty(jobs.Jobs);
				Assert.Equal(ResponseCode.InvalidCredentials, Load(jobs, "wrong"));
				Assert.Equal(ResponseCode.EmptyError, Load(jobs, "s3cret"));
				Assert.NotEmpty(jobs.Jobs);

				// Off (the window clears the box): the next session is let in.
				SaveOptions(false, null);
				Assert.Equal(ResponseCode.EmptyError, Load(jobs, null));
				Assert.NotEmpty(jobs.Jobs);
			}
			finally
			{
				AppModel.Instance.AppPassword = null;
			}
		}

		private void SaveOptions(bool enabled, string password)
		{
			var options = new AppOptionsModel(_fixture.Channel);
			options.GetAppOptionsCommand.Execute();
			options.IsAppPasswordEnabled = enabled;
			options.AppPassword = password?.ToSecureString();
			options.SetAppOptionsCommand.Execute();
		}

		/// <summary>As EnterAppPasswordControl's OK: the session's password, then the job list.</summary>
		private static ResponseCode Load(JobItemsModel jobs, string password)
		{
			AppModel.Instance.AppPassword = password?.ToSecureString();
			jobs.LoadJobItemsCommand.Execute();
			return jobs.ResponseCode;
		}
	}
}
