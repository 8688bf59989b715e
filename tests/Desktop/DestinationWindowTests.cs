using System;
using System.Text.RegularExpressions;
using DorneDex.Destination.Dropbox.Business;
using DorneDex.Stubs.BackBlaze;
using DorneDex.Stubs.Dropbox;
using Net.Tortevik.Client.BackBlaze;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Job;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using PRINORA.Channel.Contract.DataContract.Destination.Azure;
using PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using Xunit;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;

namespace Tests.Desktop
{
	/// <summary>The service for the destination window's tries, started with the Dropbox and Backblaze stand-ins' settings.</summary>
	public sealed class CloudDesktopServiceFixture : IDisposable
	{
		/// <summary>
		/// Every variable the constructor sets. Dispose clears each one so the local URLs don't
		/// stay in the process environment for later fixtures.
		/// </summary>
		private static readonly string[] Settings = { DropboxClient.ApiUrlVariable, DropboxClient.ContentUrlVariable, DropboxAuthorization.AuthorizeUrlVariable, BackBlazeClient.ApiUrlVariable };

		public CloudDesktopServiceFixture()
		{
			// Dropbox and Backblaze are property initializers, so they have already run when the
			// constructor body starts and their Url is known here.
			Environment.SetEnvironmentVariable(DropboxClient.ApiUrlVariable, Dropbox.Url);
			Environment.SetEnvironmentVariable(DropboxClient.ContentUrlVariable, Dropbox.Url);
			// The authorize address is the Dropbox URL plus "/oauth2/authorize". The sign-in test
			// expects AuthUrl to start with it, followed by "?".
			Environment.SetEnvironmentVariable(DropboxAuthorization.AuthorizeUrlVariable, Dropbox.Url + "/oauth2/authorize");
			Environment.SetEnvironmentVariable(BackBlazeClient.ApiUrlVariable, Backblaze.Url);
			// Made last, after the variables are set, so the service it starts has the local URLs
			// in its environment.
			Service = new DesktopServiceFixture();
		}

		public DropboxStandIn Dropbox { get; } = new DropboxStandIn();

		/// <summary>
		/// The same account id and key that the Backblaze test saves, so its connection test
		/// against this server can pass.
		/// </summary>
		public B2StandIn Backblaze { get; } = new B2StandIn("b2account", "b2key");

		public DesktopServiceFixture Service { get; }

		public void Dispose()
		{
			// The service stops first, while the servers it talks to are still up. The variables
			// are cleared before those servers go.
			Service.Dispose();
			foreach (var setting in Settings)
				Environment.SetEnvironmentVariable(setting, null);
			Dropbox.Dispose();
			Backblaze.Dispose();
		}
	}

	/// <summary>DestinationSettingsWindow's kinds beyond folder and FTP, over the desktop channel as its bindings make the calls.</summary>
	public class DestinationWindowTests : IClassFixture<CloudDesktopServiceFixture>
	{
		private readonly CloudDesktopServiceFixture _fixture;

		public DestinationWindowTests(CloudDesktopServiceFixture fixture)
		{
			_fixture = fixture;
		}

		private int NewJob()
		{
			// A service that never comes online fails here, with its output as the message, rather
			// than in a later call.
			Assert.True(_fixture.Service.WaitOnline(), _fixture.Service.Service.Output);
			var jobs = new JobItemsModel(_fixture.Service.Channel);
			jobs.CreateBackupJobCommand.Execute("to the cloud");
			// The job the command just created and opened. Every destination in a test is saved to
			// it.
			return jobs.OpenedJob.JobId.Value;
		}

		/// <summary>The window's defaults of the kind, the bound fields set, OK's save, and the destination loaded back.</summary>
		private T SaveAndReload<T>(int jobId, DestinationType type, Action<T> fill) where T : BaseJobDestintionInfo
		{
			var channel = _fixture.Service.Channel;
			// The defaults for the kind, as the window gets them. The cast fails if T is not the
			// info class the service returns for that kind.
			var info = (T)channel.RunF(s => s.LoadDefaultDestinationSettings(jobId, type, null)).GetValueOrThrow();
			// Job, name and path are set the same way for every kind, so fill only adds the kind's
			// own fields.
			info.JobId = jobId;
			info.ConfigurationName = type.ToString();
			info.JobDestinationSettings.Path = "backups";
			fill(info);
			var saved = channel.RunF(s => s.SaveDestinationSettings(type, info)).GetValueOrThrow();
			// Loaded back by the new destination's id, so the asserts see what the service stored,
			// not the object that was sent.
			return (T)channel.RunF(s => s.LoadDestinationSettings(jobId, saved.Destination.Id, type)).GetValueOrThrow();
		}

		[Fact]
		public void KeyedDestinations_KeepTheKeysTheWindowBinds()
		{
			var jobId = NewJob();
			var s3 = SaveAndReload<JobDestinationAmazonS3Info>(jobId, DestinationType.AmazonS3, x =>
			{
				x.AmazonAccessInfo.AccessKey = "AKIDEXAMPLE";
				x.AmazonAccessInfo.SecretKey = "s3 secret";
				x.AmazonSettingsInfo.Bucket = "backups-bucket";
				x.AmazonSettingsInfo.Region = "eu-west-1";
			});
			// One assert over all fields, so a failure shows every value that came back.
			Assert.Equal(new[] { "AKIDEXAMPLE", "s3 secret", "backups-bucket", "eu-west-1" },
				new[] { s3.AmazonAccessInfo.AccessKey, s3.AmazonAccessInfo.SecretKey, s3.AmazonSettingsInfo.Bucket, s3.AmazonSettingsInfo.Region });
			var azure = SaveAndReload<JobDestinationAzureInfo>(jobId, DestinationType.Azure, x =>
			{
				x.AzureAccessInfo.AccountName = "devstoreaccount1";
				x.AzureAccessInfo.AccountKey = "azure key";
				x.AzureSettingsInfo.Container = "backups";
				x.AzureSettingsInfo.UseCustomEndpointSuffix = true;
				x.AzureSettingsInfo.CustomEndpointSuffix = "http://127.0.0.1:10000";
			});
			Assert.Equal(new[] { "devstoreaccount1", "azure key", "backups", "http://127.0.0.1:10000" },
				new[] { azure.AzureAccessInfo.AccountName, azure.AzureAccessInfo.AccountKey, azure.AzureSettingsInfo.Container, azure.AzureSettingsInfo.CustomEndpointSuffix });
			var b2 = SaveAndReload<JobDestinationBackBlazeInfoDto>(jobId, DestinationType.BackBlaze, x =>
			{
				x.BackBlazeAccessInfo.AccountId = "b2account";
				x.BackBlazeAccessInfo.ApplicationKey = "b2key";
				x.BackBlazeSettingsInfo.BucketName = "b2bucket";
			});
			Assert.Equal(new[] { "b2account", "b2key", "b2bucket" }, new[] { b2.BackBlazeAccessInfo.AccountId, b2.BackBlazeAccessInfo.ApplicationKey, b2.BackBlazeSettingsInfo.BucketName });
			// The saved keys connect (the stand-in knows this account).
			var test = _fixture.Service.Channel.RunF(s => s.TestDestination(DestinationType.BackBlaze, b2, null)).GetValueOrThrow();
			Assert.True(test.IsSuccess, test.Message);
		}

		[Fact]
		public void ADropboxDestination_SignsInThroughTheServicesPage_AndKeepsTheToken()
		{
			var jobId = NewJob();
			// Sign-in runs inside fill, so the token is on the destination before it is saved.
			var reloaded = SaveAndReload<JobDestinationDropboxInfo>(jobId, DestinationType.Dropbox, x =>
			{
				var signIn = new DestinationSignInModel(DestinationType.Dropbox, x, _fixture.Service.Channel);
				signIn.GetAuthUrlCommand.Execute();
				Assert.StartsWith(_fixture.Dropbox.Url + "/oauth2/authorize?", signIn.AuthUrl);
				// The user's browser: the page shows the code, which the user types into the window.
				using (var browser = new System.Net.WebClient())
					signIn.Code = Regex.Match(browser.DownloadString(signIn.AuthUrl), "<code>(.+)</code>").Groups[1].Value;
				// The code is the first <code> element of the page the authorize URL returns, as
				// the user would copy it.
				signIn.ConfirmCommand.Execute();
				Assert.Equal("Backup Account", signIn.DisplayName);
				// Same reference: confirming writes the token object into the destination info
				// itself.
				Assert.Same(signIn.Token, x.Token);
			});
			Assert.Equal("Backup Account", reloaded.Token.DislayName);
			// The refresh token survives the save and reload, not just the display name.
			Assert.False(string.IsNullOrEmpty(reloaded.Token.RefreshToken));
		}
	}
}
