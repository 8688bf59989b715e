/*
 * Carries two blob times, set once at construction and read back unchanged through the
 * destination's file-attribute interface.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	/// <summary>The creation and last change times of a blob.</summary>
	public class StorageFileAttributes : IDestinationFileAttributes
	{
		/// <summary>
		/// Stores the values as passed; nothing here converts their kind or fills one from the
		/// other.
		/// </summary>
		public StorageFileAttributes(DateTime createdDateTime, DateTime updatedDateTime)
		{
			CreatedDateTime = createdDateTime;
			UpdatedDateTime = updatedDateTime;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
