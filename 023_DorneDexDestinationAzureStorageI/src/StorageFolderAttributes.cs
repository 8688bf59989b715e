/*
 * Supplies placeholder folder timestamps: both creation and update dates are fixed at
 * DateTime.MinValue.
 */
using Net.Tortevik.DorneDex.Destination.Core;

using System;

namespace DorneDex.Destination.AzureStorage.Impl
{
	public class StorageFolderAttributes : IDestinationFolderAttributes
	{
		public StorageFolderAttributes()
		{
			this.CreatedDateTime = this.UpdatedDateTime = DateTime.MinValue;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
