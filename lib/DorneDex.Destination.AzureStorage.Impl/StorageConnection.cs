using System;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;

namespace DorneDex.Destination.AzureStorage.Impl
{
	/// <summary>
	/// Opens the blob container of the configuration with Microsoft.Azure.Storage.Blob (creating
	/// it when missing) and sets the handler's current folder to the job's path in it.
	/// </summary>
	public class StorageConnection : ConnectionBase
	{
		public StorageConnection(IDestination destination)
			: base(destination)
		{
		}

		internal CloudBlobContainer Container { get; private set; }

		protected override void DoOpenConnection(bool tryCreateFolderIfNotExists = true)
		{
			var config = Destination.Configuration as StorageConfiguration
				?? throw new InvalidOperationException($"Unexpected configuration: \"{Destination.Configuration?.GetType()}\".");
			Log.Debug("{0}. Begin. Container: \"{1}\".", nameof(DoOpenConnection), config.ContainerName);

			var container = CloudStorageAccount.Parse(config.GetConnectionString())
				.CreateCloudBlobClient()
				.GetContainerReference(config.ContainerName);
			container.CreateIfNotExists();
			Container = container;

			// Folders are only parts of blob names: setting the current folder creates nothing.
			Destination.FileHandler.CurrentFolder = Destination.FileHandler.GetFolderByPath(Destination.JobDestinationInfo?.Path ?? string.Empty);

			Log.Debug("{0}. Return.", nameof(DoOpenConnection));
		}

		protected override void DoCloseConnection(bool dispose)
		{
			Container = null;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
