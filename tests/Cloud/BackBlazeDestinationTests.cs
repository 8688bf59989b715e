using System;
using System.IO;
using DorneDex.Destination.BackBlaze.Impl;
using DorneDex.Stubs.BackBlaze;
using Net.Tortevik.Client.BackBlaze;
using Net.Tortevik.Client.BackBlaze.Business;
using Net.Tortevik.DorneDex.Destination.Core;
using Tests.Destinations;
using Xunit;

namespace Tests.Cloud
{
	/// <summary>The Backblaze B2 destination (type 10) against the B2 stand-in on loopback.</summary>
	public sealed class BackBlazeDestinationTests : IDisposable
	{
		private readonly B2StandIn _service = new B2StandIn("acc1", "key1");

		public BackBlazeDestinationTests()
		{
			// ApiUrl is static, so it is cleared in Dispose.
			BackBlazeClient.ApiUrl = _service.Url;
		}

		public void Dispose()
		{
			BackBlazeClient.ApiUrl = null;
			_service.Dispose();
		}

		private static IDestination Create(string key)
		{
			return DestinationRoundTrip.Create(10, new BackBlazeConfiguration { BucketName = "backups" }, new BackBlazeAccessInfo("acc1", key));
		}

		[Fact]
		public void Destination_CreatesBucketAndStoresListsReadsDeletes()
		{
			using (var destination = Create("key1"))
			{
				DestinationRoundTrip.Run(destination);
			}
			// The bucket is created from BucketName.
			Assert.Equal(new[] { "backups" }, _service.BucketNames);
		}

		[Fact]
		public void OneByteFile_ReadsBackWhole()
		{
			using (var destination = Create("key1"))
			{
				// A one-byte file is the smallest read-back, so no byte may be dropped.
				Assert.Equal(new byte[] { 7 }, DestinationRoundTrip.StoreAndReadBack(destination, new byte[] { 7 }));
			}
		}

		[Fact]
		public void Token_ExpiredIsRenewedOnce_RefusedKeyStops()
		{
			using (var destination = Create("key1"))
			{
				destination.Connection.Open();
				_service.ExpireTokens();
				Assert.Empty(destination.FileHandler.Search("*", DestinationItemType.File));
				// There are two authorizations: Open plus one renewal after the expiry.
				Assert.Equal(2, _service.Authorizations);
			}
			using (var destination = Create("wrong"))
			{
				var error = Assert.Throws<B2ServiceException>(() => destination.Connection.Open());
				// A wrong key surfaces from Open as B2ServiceException itself, not wrapped.
				Assert.Equal("unauthorized", error.Code);
			}
		}
	}
}
