using System;
using System.Text.RegularExpressions;
using DorneDex.Stubs.Box;
using Net.Tortevik.Client.Box;
using Net.Tortevik.Client.Box.Business.Auth;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Job;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using Xunit;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;

namespace Tests.Desktop
{
	/// <summary>The service for the destination window's Box sign-in, started with the Box stand-in's settings.</summary>
	public sealed class BoxDesktopServiceFixture : IDisposable
	{
		/// <summary>
		/// The variables the constructor sets; Dispose clears each of them.
		/// </summary>
		private static readonly string[] Settings = { BoxClient.ApiUrlVariable, BoxClient.UploadUrlVariable, BoxAuthorization.AuthorizeUrlVariable };

		public BoxDesktopServiceFixture()
		{
			Environment.SetEnvironmentVariable(BoxClient.ApiUrlVariable, Box.Url);
			Environment.SetEnvironmentVariable(BoxClient.UploadUrlVariable, Box.Url + "/api");
			Environment.SetEnvironmentVariable(BoxAuthorization.AuthorizeUrlVariable, Box.Url + "/api/oauth2/authorize");
			// Started after the variables are set, so the service starts with these addresses.
			Service = new DesktopServiceFixture();
		}

		public BoxStandIn Box { get; } = new BoxStandIn();

		public DesktopServiceFixture Service { get; }

		public void Dispose()
		{
			// The service goes first, while the addresses it was given still answer.
			Service.Dispose();
			foreach (var setting in Settings)
				Environment.SetEnvironmentVariable(setting, null);
			Box.Dispose();
		}
	}

	/// <summary>The destination window's Sign in..., Code and Confirm for a provider other than Dropbox, over the desktop channel.</summary>
	public class DestinationSignInTests : IClassFixture<BoxDesktopServiceFixture>
	{
		private readonly BoxDesktopServiceFixture _fixture;

		public DestinationSignInTests(BoxDesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void ABoxDestination_SignsInWithTheCodeTheServicesPageShows_NotAnother()
		{
			var channel = _fixture.Service.Channel;
			// On failure the service's output is shown as the message.
			Assert.True(_fixture.Service.WaitOnline(), _fixture.Service.Service.Output);
			var jobs = new JobItemsModel(channel);
			jobs.CreateBackupJobCommand.Execute("to box");
			var jobId = jobs.OpenedJob.JobId.Value;
			var info = (JobDestinationBoxInfo)channel.RunF(s => s.LoadDefaultDestinationSettings(jobId, DestinationType.Box, null)).GetValueOrThrow();
			var signIn = new DestinationSignInModel(DestinationType.Box, info, channel);
			signIn.GetAuthUrlCommand.Execute();
			Assert.StartsWith(_fixture.Box.Url + "/api/oauth2/authorize?", signIn.AuthUrl);
			// A code the page never issued must fail and leave no account name behind.
			signIn.Code = "code-of-no-page";
			Assert.ThrowsAny<Exception>(() => signIn.ConfirmCommand.Execute());
			Assert.Null(signIn.DisplayName);
			using (var browser = new System.Net.WebClient())
				signIn.Code = Regex.Match(browser.DownloadString(signIn.AuthUrl), "<code>(.+)</code>").Groups[1].Value;
			signIn.ConfirmCommand.Execute();
			Assert.Equal("Backup Operator", signIn.DisplayName);
			// The refresh token lands in the info object the sign-in model was given.
			Assert.False(string.IsNullOrEmpty(info.BoxAccessInfo.RefreshToken));
		}
	}
}
