using System;
using Microsoft.Azure.Storage.Blob;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage.Impl
{
	/// <summary>The times of a blob, from its properties (its creation time when the service gives one, else its last change).</summary>
	public class StorageFileAttributes : IDestinationFileAttributes
	{
		public StorageFileAttributes(BlobProperties properties)
		{
			UpdatedDateTime = properties?.LastModified?.UtcDateTime ?? DateTime.MinValue;
			CreatedDateTime = properties?.Created?.UtcDateTime ?? UpdatedDateTime;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
