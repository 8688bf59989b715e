using System;
using DorneDex.Stubs.YandexDisk;
using Net.Tortevik.Client.YandexDisk;
using Net.Tortevik.DorneDex.Destination.YandexDisk.Impl;
using Tests.Destinations;
using Xunit;

namespace Tests.YandexDisk
{
	/// <summary>
	/// The Yandex Disk destination (type 11) against the Yandex Disk stand-in on loopback, with its
	/// access info as the service saves it: the stored token, SingleToken false.
	/// </summary>
	public sealed class YandexDiskDestinationTests : IDisposable
	{
		private readonly YandexDiskStandIn _service = new YandexDiskStandIn();

		public YandexDiskDestinationTests()
		{
			Environment.SetEnvironmentVariable(YandexDiskClient.ApiUrlVariable, _service.Url);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable(YandexDiskClient.ApiUrlVariable, null);
			_service.Dispose();
		}

		[Fact]
		public void Destination_MakesJobFolder_StoresListsReadsDeletes()
		{
			var access = new YDAccessInfo
			{
				SingleToken = false,
				TokenInfo = new YDTokenInfo(_service.IssueToken(), "bearer", DateTime.UtcNow, null, "refresh")
			};
			using (var destination = DestinationRoundTrip.Create(11, new YDConfiguration(), access))
			{
				destination.JobDestinationInfo = new YDJobDestinationInfo { Path = "/Backups/SQL/" };
				DestinationRoundTrip.Run(destination);
			}
			Assert.Equal(new[] { "disk:/Backups", "disk:/Backups/SQL" }, _service.Paths);
		}
	}
}
