using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DorneDex.Stubs.Box;
using Net.Tortevik.Client.Box;
using Net.Tortevik.Client.Box.Business.Auth;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.DorneDex.Destination.Box.Impl;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Tests.Destinations;
using Xunit;

namespace Tests.Box
{
	/// <summary>
	/// The Box destination (type 7) against the Box stand-in on loopback, with its access info as the
	/// service saves it (SingleToken): tokens come from the common token source.
	/// </summary>
	[Collection("CommonTokenSource")]
	public sealed class BoxDestinationTests : IDisposable
	{
		/// <summary>
		/// The tests in the "CommonTokenSource" collection run one at a time because they set the
		/// same static token source.
		/// </summary>
		private readonly BoxStandIn _service = new BoxStandIn();
		private int _tokensRequested;

		public BoxDestinationTests()
		{
			Environment.SetEnvironmentVariable(BoxClient.ApiUrlVariable, _service.Url);
			Environment.SetEnvironmentVariable(BoxClient.UploadUrlVariable, _service.Url + "/api");
		}

		public void Dispose()
		{
			// Both static hooks are cleared so the next test in the collection does not call this
			// instance's counter.
			CommonTokenSource.RequestToken = null;
			CommonTokenSource.RequestResetToken = null;
			Environment.SetEnvironmentVariable(BoxClient.ApiUrlVariable, null);
			Environment.SetEnvironmentVariable(BoxClient.UploadUrlVariable, null);
			_service.Dispose();
		}

		private IDestination Create(Func<string> token)
		{
			CommonTokenSource.RequestToken = config =>
			{
				_tokensRequested++;
				return new SimpleTokenInfo { AccessToken = token(), TokenType = "Bearer", CreatedAt = DateTime.UtcNow };
			};
			// The access info is saved as SingleToken with the token "saved". Live tokens still
			// come from CommonTokenSource.
			var access = new BoxAccessInfo { SingleToken = true, TokenInfo = new BoxTokenInfo("saved", "Bearer", DateTime.UtcNow, null, "refresh") };
			var destination = DestinationRoundTrip.Create(7, new BoxConfiguration(), access);
			destination.JobDestinationInfo = new BoxJobDestinationInfo { Path = "Backups/SQL" };
			return destination;
		}

		[Fact]
		public void Destination_MakesJobFolder_StoresListsReadsDeletes()
		{
			using (var destination = Create(_service.IssueToken))
			{
				var stored = (BoxAccessInfo)destination.Configuration.AccessInfo;
				Assert.True(stored.SingleToken);
				Assert.Equal("saved", stored.TokenInfo.AccessToken);
				DestinationRoundTrip.Run(destination);
			}
			// A whole round trip asks for a token only once.
			Assert.Equal(1, _tokensRequested);
			// "Backups/SQL" creates each level in order, parent first.
			Assert.Equal(new[] { "Backups", "Backups/SQL" }, _service.Paths);
		}

		[Fact]
		public void Upload_OverFiftyMegabytesGoesInParts_ATakenNameGetsANewVersion()
		{
			var local = new FileInfo(Path.GetTempFileName());
			try
			{
				// The file is one byte above ChunkedUploadMinSize, so it takes the chunked path.
				var data = new byte[BoxClient.ChunkedUploadMinSize + 1];
				// The fixed seed gives the same bytes on every run.
				new Random(7).NextBytes(data);
				File.WriteAllBytes(local.FullName, data);
				string sha1;
				using (var hash = SHA1.Create())
					sha1 = string.Concat(hash.ComputeHash(data).Select(b => b.ToString("x2")));
				var token = _service.IssueToken();
				// This client is built directly and does not go through CommonTokenSource.
				var client = new BoxClient(new BoxAuthenticator(_ => new SimpleTokenInfo { AccessToken = token }), _service.Url, _service.Url + "/api");
				var first = client.UploadFile(BoxClient.RootFolderId, "big.bak", local.FullName);
				var second = client.UploadFile(BoxClient.RootFolderId, "big.bak", local.FullName);
				// Uploading to a taken name keeps the file id and adds a new version, so only one
				// path exists.
				Assert.Equal(first.Id, second.Id);
				Assert.Equal(data.Length, second.Size);
				Assert.Equal(sha1, second.Sha1);
				Assert.Equal(new[] { "big.bak" }, _service.Paths);
			}
			finally
			{
				local.Delete();
			}
		}

		[Fact]
		public void Token_RefusedIsResetAndAskedOnce_ThenStops()
		{
			using (var destination = Create(_service.IssueToken))
			{
				destination.Connection.Open();
				// Tokens expire after Open, so the next call resets and asks once more, for 2
				// requests in total.
				_service.ExpireTokens();
				Assert.Empty(destination.FileHandler.Search("*", DestinationItemType.File));
				Assert.Equal(2, _tokensRequested);
			}
			using (var destination = Create(() => "refused"))
			{
				// A refused token fails at Open as a DestinationException wrapping Unauthorized.
				var error = Assert.Throws<DestinationException>(() => destination.Connection.Open());
				Assert.Equal(System.Net.HttpStatusCode.Unauthorized, Assert.IsType<BoxServiceException>(error.InnerException).StatusCode);
			}
		}
	}
}
