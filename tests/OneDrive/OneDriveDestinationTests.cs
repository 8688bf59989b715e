using System;
using System.Linq;
using System.Net;
using DorneDex.Stubs.OneDrive;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.OneDrive;
using Net.Tortevik.Client.OneDrive.Business.Model;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl;
using Tests.Destinations;
using Xunit;
using OneDriveToken = Net.Tortevik.DorneDex.Destination.OneDrive.Impl.TokenInfo;
using BusinessToken = Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.TokenInfo;

namespace Tests.OneDrive
{
	/// <summary>
	/// Both OneDrive destinations, over each API they speak (Live Connect, the business site's drive
	/// API, Microsoft Graph), against the Microsoft services' stand-in on loopback.
	/// </summary>
	[Collection("CommonTokenSource")]
	public sealed class OneDriveDestinationTests : IDisposable
	{
		private readonly OneDriveStandIn _service = new OneDriveStandIn();
		private int _tokensRequested;

		public OneDriveDestinationTests()
		{
			Environment.SetEnvironmentVariable(OneDriveClient.ApiUrlVariable, _service.Url + "/v5.0");
			Environment.SetEnvironmentVariable(OneDriveClient.GraphApiUrlVariable, _service.Url + "/v1.0");
		}

		public void Dispose()
		{
			CommonTokenSource.RequestToken = null;
			Environment.SetEnvironmentVariable(OneDriveClient.ApiUrlVariable, null);
			Environment.SetEnvironmentVariable(OneDriveClient.GraphApiUrlVariable, null);
			_service.Dispose();
		}

		/// <summary>A destination with a stored token, as the service saves it; the token source hands out <paramref name="sourceToken"/>.</summary>
		private IDestination Create(bool business, byte apiType, string storedToken, Func<string> sourceToken)
		{
			CommonTokenSource.RequestToken = config =>
			{
				_tokensRequested++;
				return new SimpleTokenInfo { AccessToken = sourceToken(), TokenType = "Bearer", CreatedAt = DateTime.UtcNow };
			};
			if (business)
			{
				var settings = new OneDrive4BusinessConfiguration { EndPoint = _service.Url };
				var access = new OneDrive4BusinessAccessInfo(new BusinessToken(storedToken, "Bearer", DateTime.UtcNow, null, null))
				{
					ApiType = (OneDriveForBusinessServiceType)apiType
				};
				return DestinationRoundTrip.Create(settings.DestinationTypeId, settings, access);
			}
			var configuration = new OneDriveConfiguration();
			var accessInfo = new OneDriveAccessInfo(new OneDriveToken(storedToken, "Bearer", DateTime.UtcNow, null, null))
			{
				ApiType = (OneDriveServiceType)apiType
			};
			return DestinationRoundTrip.Create(configuration.DestinationTypeId, configuration, accessInfo);
		}

		[Theory]
		[InlineData(false, 0)] // OneDrive over Live Connect
		[InlineData(false, 2)] // OneDrive over Graph (the type new sign-ins get)
		[InlineData(true, 0)]  // OneDrive for Business over the site's drive API
		[InlineData(true, 1)]  // OneDrive for Business over Graph
		public void Destination_StoresListsReadsDeletes(bool business, byte apiType)
		{
			using (var destination = Create(business, apiType, _service.IssueToken(), _service.IssueToken))
			{
				DestinationRoundTrip.Run(destination);
			}
			Assert.Empty(_service.FilePaths);
			Assert.Equal(0, _tokensRequested);
		}

		/// <summary>A file over the simple upload's limit goes through an upload session, slice by slice.</summary>
		[Theory]
		[InlineData(true, 0)] // the business site's drive API
		[InlineData(false, 2)] // Graph
		public void LargeFile_GoesInSlicesAndReadsBack(bool business, byte apiType)
		{
			var work = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DorneDexOd_" + Guid.NewGuid().ToString("N")));
			try
			{
				var content = new byte[5 * 1024 * 1024 + 123];
				new Random(7).NextBytes(content);
				var local = new System.IO.FileInfo(System.IO.Path.Combine(work.FullName, "big.bak"));
				System.IO.File.WriteAllBytes(local.FullName, content);
				using (var destination = Create(business, apiType, _service.IssueToken(), _service.IssueToken))
				{
					destination.Connection.Open();
					var handler = destination.FileHandler;
					long progress = 0;
					handler.FileUploadProgress += (sender, args) => progress = Math.Max(progress, args.Position);
					Assert.Equal(content.LongLength, handler.UploadFile(new LocalFileInfo(local), "big.bak").Length);
					Assert.Equal(content.LongLength, progress);
					var back = work.CreateSubdirectory("back");
					using (var download = new FileDownloadToFolderHandler(handler.GetFile(handler.CurrentFolder, "big.bak"), back))
					{
						handler.DownloadFile(download);
					}
					Assert.Equal(content, System.IO.File.ReadAllBytes(System.IO.Path.Combine(back.FullName, "big.bak")));
				}
			}
			finally
			{
				work.Delete(true);
			}
		}

		[Theory]
		[InlineData(false, 0)]
		[InlineData(false, 2)]
		[InlineData(true, 0)]
		[InlineData(true, 1)]
		public void Token_RefusedIsRenewedOnce_RefusedAgainStops(bool business, byte apiType)
		{
			// The stored token has expired at the service: the call is made again with one from the token source.
			var stale = _service.IssueToken();
			_service.ExpireTokens();
			using (var destination = Create(business, apiType, stale, _service.IssueToken))
			{
				destination.Connection.Open();
				Assert.Null(destination.FileHandler.GetFile(destination.FileHandler.CurrentFolder, "none.bak"));
				Assert.Equal(1, _tokensRequested);
			}

			// The token source's token is refused too: the job stops with the service's 401.
			using (var destination = Create(business, apiType, null, () => "refused"))
			{
				var error = Record.Exception(() =>
				{
					destination.Connection.Open();
					destination.FileHandler.GetFile(destination.FileHandler.CurrentFolder, "none.bak");
				});
				Assert.True(Unauthorized(error), error?.ToString());
			}
		}

		private static bool Unauthorized(Exception error)
		{
			for (var e = error; e != null; e = e.InnerException)
			{
				if ((e as InteractionException)?.StatusCode == HttpStatusCode.Unauthorized ||
					(e as Microsoft.Graph.ServiceException)?.StatusCode == HttpStatusCode.Unauthorized)
				{
					return true;
				}
			}
			return error is AggregateException aggregate && aggregate.InnerExceptions.Any(Unauthorized);
		}
	}
}
