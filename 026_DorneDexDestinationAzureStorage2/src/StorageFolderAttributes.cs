/*
 * Holds a folder's creation and update times, fixed at construction, as an
 * IDestinationFolderAttributes.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using System;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	public class StorageFolderAttributes : IDestinationFolderAttributes
	{
		public StorageFolderAttributes(DateTime createdDateTime, DateTime updatedDateTime)
		{
			CreatedDateTime = createdDateTime;
			UpdatedDateTime = updatedDateTime;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
