using System;
using Azure.Storage.Blobs;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	/// <summary>
	/// Opens the blob container of the configuration (creating it when missing) and sets the
	/// handler's current folder to the job's path in it.
	/// </summary>
	public class StorageConnection : ConnectionBase
	{
		/// <summary>Block size of an upload before it is raised to fit the service's block limit (4 MiB).</summary>
		public const long DefaultInitialTransferSize = 4L * 1024 * 1024;

		public StorageConnection(IDestination destination)
			: base(destination)
		{
		}

		internal BlobContainerClient BlobContainerClient { get; private set; }

		internal long InitialTransferSize => DefaultInitialTransferSize;

		internal int MaximumConcurrency =>
			(Destination.JobDestinationInfo as StorageJobDestinationInfo)?.MaxConcurrentUploads ?? StorageJobDestinationInfo.DefaultMaxConcurrentUploads;

		protected override void DoOpenConnection(bool tryCreateFolderIfNotExists = true)
		{
			var config = Destination.Configuration as StorageConfiguration
				?? throw new InvalidOperationException($"Unexpected configuration: \"{Destination.Configuration?.GetType()}\".");
			Log.Debug("{0}. Begin. Container: \"{1}\".", nameof(DoOpenConnection), config.ContainerName);

			var container = new BlobServiceClient(config.GetConnectionString()).GetBlobContainerClient(config.ContainerName);
			container.CreateIfNotExists();
			BlobContainerClient = container;

			var handler = Destination.FileHandler;
			if (tryCreateFolderIfNotExists)
			{
				var path = Destination.JobDestinationInfo?.Path;
				handler.CurrentFolder = string.IsNullOrEmpty(path)
					? handler.GetFolderByPath(string.Empty)
					: handler.GetFolderByPath(path);
			}

			Log.Debug("{0}. Return.", nameof(DoOpenConnection));
		}

		protected override void DoCloseConnection(bool dispose)
		{
			BlobContainerClient = null;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
