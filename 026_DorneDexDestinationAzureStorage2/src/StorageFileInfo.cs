/*
 * Describes one blob as a destination file, normalizing its name and taking length and times from
 * whichever SDK result is at hand: full properties, a listing entry or an upload response.
 */
using Azure.Storage.Blobs.Models;
using Net.Tortevik.DorneDex.Destination.Core;
using System;
using System.Linq;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	public class StorageFileInfo : IDestinationFileInfo
	{
		/// <summary>
		/// Trims '/' and '\\' from both ends, turns backslashes into '/', and takes Name after the
		/// last separator: "\\dir\\a.txt" gives FullName "dir/a.txt" and Name "a.txt", while a name
		/// without separators is its own Name.
		/// </summary>
		private StorageFileInfo(string fullName)
		{
			if (fullName == null)
			{
				throw new ArgumentNullException(nameof(fullName));
			}

			var pathDelimiters = StorageFileHandler.EnumeratePathSeparators().ToArray();
			FullName = fullName.Trim(pathDelimiters).Replace('\\', '/');
			Name = FullName.Substring(FullName.LastIndexOfAny(pathDelimiters) + 1);
		}

		public StorageFileInfo(string fullName, BlobProperties blobProperties) : this(fullName)
		{
			if (blobProperties == null)
			{
				throw new ArgumentNullException(nameof(blobProperties));
			}

			Length = blobProperties.ContentLength;
			FileAttributes = new StorageFileAttributes(
				blobProperties.CreatedOn.LocalDateTime,
				blobProperties.LastModified.LocalDateTime);
		}

		/// <summary>
		/// Listing entries may lack length and dates, which become 0 and DateTime.MinValue.
		/// </summary>
		public StorageFileInfo(string fullName, BlobItemProperties blobItemProperties) : this(fullName)
		{
			if (blobItemProperties == null)
			{
				throw new ArgumentNullException(nameof(blobItemProperties));
			}

			Length = blobItemProperties.ContentLength ?? 0;
			FileAttributes = new StorageFileAttributes(
				blobItemProperties.CreatedOn?.LocalDateTime ?? DateTime.MinValue,
				blobItemProperties.LastModified?.LocalDateTime ?? DateTime.MinValue);
		}

		/// <summary>
		/// An upload response carries no creation time or length, so LastModified fills both times
		/// and the caller passes the length.
		/// </summary>
		public StorageFileInfo(string fullName, long length, BlobContentInfo blobContentInfo) : this(fullName)
		{
			if (blobContentInfo == null)
			{
				throw new ArgumentNullException(nameof(blobContentInfo));
			}
			
			Length = length;
			FileAttributes = new StorageFileAttributes(blobContentInfo.LastModified.LocalDateTime, blobContentInfo.LastModified.LocalDateTime);
		}

		public IDestinationFileAttributes FileAttributes { get; }
		
		public long Length { get; }

		/// <summary>
		/// Blobs have no id apart from FullName.
		/// </summary>
		public string Id => null;
		
		public DestinationItemType ItemType => DestinationItemType.File;

		public string Name { get; }

		public string FullName { get; }

		public override string ToString()
		{
			return $@"{nameof(FullName)}:""{FullName}""; {nameof(Name)}:""{Name}""; {nameof(Length)}:""{Length}""; {nameof(Id)}:""{Id}""; " +
				$@"{nameof(ItemType)}:""{ItemType}""; {nameof(FileAttributes)}:""{FileAttributes}""";
		}
	}
}
