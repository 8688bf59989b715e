using System;
using System.IO;
using Net.Tortevik.DorneDex.Destination.Core;
using Xunit;
using Storage = DorneDex.Destination.AzureStorage.Impl;
using Storage2 = DorneDex.Destination.AzureStorage2.Impl;

namespace Tests.Destinations
{
	/// <summary>azurite's blob service on loopback, with its data in a folder of its own.</summary>
	public sealed class AzuriteServer : IDisposable
	{
		/// <summary>The emulator's well-known development account.</summary>
		public const string AccountName = "devstoreaccount1";
		public const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

		private readonly LoopbackServer _server;
		private readonly string _data = Path.Combine(Path.GetTempPath(), "DorneDexAzurite_" + Guid.NewGuid().ToString("N"));

		public AzuriteServer()
		{
			if (LoopbackServer.Find("azurite-blob") == null)
				return;
			Directory.CreateDirectory(_data);
			_server = new LoopbackServer("azurite-blob", port => $"--blobHost 127.0.0.1 --blobPort {port} --location {_data} --skipApiVersionCheck --silent");
			BlobService = $"http://127.0.0.1:{_server.Port}";
		}

		/// <summary>The address that the settings' custom endpoint names instead of an Azure cloud's suffix.</summary>
		public string BlobService { get; }

		public void Dispose()
		{
			_server?.Dispose();
			if (Directory.Exists(_data))
				Directory.Delete(_data, true);
		}
	}

	public sealed class AzureStorageDestinationTests : IClassFixture<AzuriteServer>
	{
		private const string Install = "npm install -g azurite";
		private readonly AzuriteServer _azurite;

		public AzureStorageDestinationTests(AzuriteServer azurite)
		{
			_azurite = azurite;
		}

		/// <summary>
		/// Destination type 8 as the service stores it; the older plug-in (not in the destination
		/// factory any more) is built from the same settings.
		/// </summary>
		private IDestination Create(bool olderPlugIn, string container, string accountKey, string path)
		{
			var accessInfo = new Storage2.StorageAccessInfo { AccountName = AzuriteServer.AccountName, AccountKey = accountKey };
			IDestination destination = olderPlugIn
				? new Storage.StorageConfiguration { ContainerName = container, UseCustomEndpointSuffix = true, CustomEndpointSuffix = _azurite.BlobService, AccessInfo = accessInfo }.CreateDestination()
				: DestinationRoundTrip.Create(8, new Storage2.StorageConfiguration(container, true, _azurite.BlobService), accessInfo);
			destination.JobDestinationInfo = new Storage2.StorageJobDestinationInfo { Path = path };
			return destination;
		}

		[ServerTheory("azurite-blob", Install)]
		[InlineData(false, "backups2", "server1/daily")]
		[InlineData(true, "backups1", "")]
		public void Destination_StoresListsReadsAndDeletesABackup(bool olderPlugIn, string container, string path)
		{
			using (var destination = Create(olderPlugIn, container, AzuriteServer.AccountKey, path))
			{
				DestinationRoundTrip.Run(destination);
			}
		}

		[ServerFact("azurite-blob", Install)]
		public void TestConnection_FailsForAWrongAccountKey()
		{
			using (var destination = Create(false, "backups3", Convert.ToBase64String(new byte[64]), string.Empty))
			{
				TestResult result = DestinationRoundTrip.Test(destination);

				Assert.Equal(TestStatus.Failed, result.Status);
				Assert.Contains("403", result.Exception.ToString());
			}
		}
	}
}
