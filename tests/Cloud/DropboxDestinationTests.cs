using System;
using Dropbox.Api;
using DorneDex.Destination.Dropbox.Impl;
using DorneDex.Stubs.Dropbox;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Tests.Destinations;
using Xunit;

namespace Tests.Cloud
{
	/// <summary>
	/// The Dropbox destination against the Dropbox stand-in on loopback; the token comes from the
	/// common token source, as the service hands it out.
	/// </summary>
	[Collection("CommonTokenSource")]
	public sealed class DropboxDestinationTests : IDisposable
	{
		private readonly DropboxStandIn _service = new DropboxStandIn();
		private int _tokensRequested;

		public DropboxDestinationTests()
		{
			Environment.SetEnvironmentVariable("DORNEDEX_DROPBOX_API_URL", _service.Url);
			Environment.SetEnvironmentVariable("DORNEDEX_DROPBOX_CONTENT_URL", _service.Url);
		}

		public void Dispose()
		{
			// The static hook is cleared so the next test in the collection starts without it.
			CommonTokenSource.RequestToken = null;
			Environment.SetEnvironmentVariable("DORNEDEX_DROPBOX_API_URL", null);
			Environment.SetEnvironmentVariable("DORNEDEX_DROPBOX_CONTENT_URL", null);
			_service.Dispose();
		}

		private IDestination Create(Func<string> token)
		{
			CommonTokenSource.RequestToken = config =>
			{
				_tokensRequested++;
				return new SimpleTokenInfo { AccessToken = token(), TokenType = "bearer", CreatedAt = DateTime.UtcNow };
			};
			var configuration = new DropboxConfiguration();
			// The destination type id is taken from the configuration itself.
			return DestinationRoundTrip.Create(configuration.DestinationTypeId, configuration, new DropboxAccessInfo());
		}

		[Fact]
		public void Destination_StoresListsReadsDeletes()
		{
			using (var destination = Create(_service.IssueToken))
			{
				DestinationRoundTrip.Run(destination);
			}
		}

		[Fact]
		public void OneByteFile_ReadsBackWhole()
		{
			using (var destination = Create(_service.IssueToken))
			{
				Assert.Equal(new byte[] { 7 }, DestinationRoundTrip.StoreAndReadBack(destination, new byte[] { 7 }));
			}
		}

		[Fact]
		public void Token_ExpiredIsRenewed_RefusedStops()
		{
			// The first token handed out has expired: the call is made again with the next one.
			var stale = _service.IssueToken();
			_service.ExpireTokens();
			// The first request gets the expired token and later ones get fresh ones, hence 2
			// requests.
			using (var destination = Create(() => _tokensRequested == 1 ? stale : _service.IssueToken()))
			{
				destination.Connection.Open();
				// A missing file gives null, not an error.
				Assert.Null(destination.FileHandler.GetFile(destination.FileHandler.CurrentFolder, "none.bak"));
				Assert.Equal(2, _tokensRequested);
			}
			using (var destination = Create(() => "refused"))
			{
				// Open does not check the token. The refusal appears on the first call, as
				// DestinationException over AuthException with InvalidAccessToken.
				destination.Connection.Open();
				var error = Assert.Throws<DestinationException>(() => destination.FileHandler.GetFile(destination.FileHandler.CurrentFolder, "none.bak"));
				Assert.IsType<AuthError.InvalidAccessToken>(Assert.IsType<AuthException>(error.InnerException).ErrorResponse);
			}
		}
	}
}
