using System;
using System.Linq;
using DorneDex.Destination.GoogleDrive.Impl;
using DorneDex.Stubs.GoogleDrive;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Tests.Destinations;
using Tortevik.Net.DorneDex.Service.OAuth2;
using Xunit;

namespace Tests.GoogleDrive
{
	/// <summary>
	/// The Google Drive destination (014) against the Drive stand-in on loopback: the token is the one
	/// the destination's settings store, or the one the service hands out (SingleToken), which the
	/// service renews from the refresh token through Google's token endpoint.
	/// </summary>
	[Collection("CommonTokenSource")]
	public sealed class GoogleDriveDestinationTests : IDisposable
	{
		private readonly DriveStandIn _service = new DriveStandIn();

		public GoogleDriveDestinationTests()
		{
			Environment.SetEnvironmentVariable(DriveClient.ApiUrlVariable, _service.Url);
			Environment.SetEnvironmentVariable(DriveClient.TokenUrlVariable, _service.TokenUrl);
		}

		public void Dispose()
		{
			CommonTokenSource.RequestToken = null;
			CommonTokenSource.RequestResetToken = null;
			Environment.SetEnvironmentVariable(DriveClient.ApiUrlVariable, null);
			Environment.SetEnvironmentVariable(DriveClient.TokenUrlVariable, null);
			_service.Dispose();
		}

		private static IDestination Create(string accessToken, string refreshToken = null, bool? singleToken = null, string path = null)
		{
			var access = new DriveAccessInfo(new TokenInfo(accessToken, "Bearer", DateTime.UtcNow, DateTime.UtcNow.AddHours(1), refreshToken)) { SingleToken = singleToken };
			var destination = DestinationRoundTrip.Create(5, new DriveConfiguration(), access);
			destination.JobDestinationInfo = new DriveJobDestinationInfo { Path = path };
			return destination;
		}

		[Fact]
		public void Destination_StoresListsReadsDeletes()
		{
			using (var destination = Create(_service.IssueToken(), path: "Backups/Daily"))
			{
				DestinationRoundTrip.Run(destination);
				Assert.Equal("/Backups/Daily", ((DriveFolderInfo)destination.FileHandler.CurrentFolder).Path);
				// The apps name the destination after the account, and a job checks the largest file
				// the drive takes.
				Assert.Equal("Stand-in User", destination.Configuration.ConfigurationPresenter.CreateName());
				Assert.Equal(5242880000000, destination.Configuration.ConfigurationInfo.MaxFileSize);
			}
			Assert.Equal(new[] { "Backups" }, _service.Children(_service.RootFolderId));
		}

		[Fact]
		public void OneByteFile_ReadsBackWhole()
		{
			using (var destination = Create(_service.IssueToken()))
			{
				Assert.Equal(new byte[] { 7 }, DestinationRoundTrip.StoreAndReadBack(destination, new byte[] { 7 }));
			}
		}

		[Fact]
		public void Token_ExpiredIsRenewed_RefusedStops()
		{
			// The service's token has expired: Drive refuses it, the destination has it reset and
			// asks again, and the service renews it from the refresh token (its OAuth2 handler).
			string refresh = _service.IssueRefreshToken(), stale = _service.IssueToken();
			_service.ExpireTokens();
			int resets = 0;
			CommonTokenSource.RequestResetToken = config => resets++;
			CommonTokenSource.RequestToken = config => resets == 0
				? new SimpleTokenInfo { AccessToken = stale, TokenType = "Bearer" }
				: (ITokenInfo)OAuth2LocalHandler.RefreshGoogleDriveToken(new TokenInfo(stale, "Bearer", DateTime.UtcNow, null, refresh) { Version = 3 });
			using (var destination = Create(stale, refresh, singleToken: true))
			{
				destination.Connection.Open();
				Assert.Null(destination.FileHandler.GetFile(destination.FileHandler.CurrentFolder, "none.bak"));
			}
			Assert.Equal(1, _service.Renewals);
			Assert.True(resets > 0);

			// A stored token that Drive refuses stops the job with Drive's answer, after one more try.
			using (var destination = Create("refused"))
			{
				var error = Assert.Throws<InteractionException>(() => destination.Connection.Open());
				Assert.Equal(System.Net.HttpStatusCode.Unauthorized, error.StatusCode);
			}

			// A refresh token that Google revoked gets no new token.
			var refused = Assert.Throws<InteractionException>(() => OAuth2LocalHandler.RefreshGoogleDriveToken(new TokenInfo(stale, "Bearer", DateTime.UtcNow, null, "revoked") { Version = 3 }));
			Assert.Equal(System.Net.HttpStatusCode.BadRequest, refused.StatusCode);
		}

		[Theory]
		[InlineData("https://drive.google.com/drive/folders/{0}", null)]
		[InlineData("https://drive.google.com/drive/u/0/folders/{0}/Daily", "not found")]
		[InlineData("https://docs.example.com/drive/folders/{0}", "invalid")]
		public void FolderLink_OpensTheSharedFolder_NeverCreatesIt(string link, string error)
		{
			// A job's folder given as a Drive folder link is that folder (and a path under it),
			// looked up, never created; a link of another site is refused.
			string shared = _service.AddFolder("Shared", _service.RootFolderId);
			using (var destination = Create(_service.IssueToken(), path: string.Format(link, shared)))
			{
				if (error == null)
				{
					destination.Connection.Open();
					Assert.Equal(shared, ((DriveFolderInfo)destination.FileHandler.CurrentFolder).Id);
				}
				else
				{
					Assert.Throws<DestinationException>(() => destination.Connection.Open());
				}
			}
			Assert.Equal(new[] { "Shared" }, _service.Children(_service.RootFolderId));
			Assert.Empty(_service.Children(shared));
		}
	}
}
