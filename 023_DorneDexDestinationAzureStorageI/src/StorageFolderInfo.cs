/*
 * Describes a blob-storage folder as a destination item, either the top level of a container or a
 * virtual directory inside one. Both forms hold a CloudBlobDirectory and placeholder attributes.
 * The container form has an empty name and path, while the directory form derives both from the
 * directory URI's local path.
 */
using System;
using System.Linq;

using Microsoft.Azure.Storage.Blob;

using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage.Impl
{
	public class StorageFolderInfo : IDestinationFolderInfo
	{
		public StorageFolderInfo(CloudBlobContainer container)
		{
			// An empty prefix gives the directory reference for the container's top level.
			this.Directory = container.GetDirectoryReference(string.Empty);
			this.ItemType = DestinationItemType.Folder;
			this.Name = string.Empty;

			this.FolderAttributes = new StorageFolderAttributes();

			this.Path = string.Empty;
		}

		public StorageFolderInfo(CloudBlobDirectory directory)
		{
			this.Directory = directory;
			this.ItemType = DestinationItemType.Folder;
			this.Name = GetFolderName(directory.Uri.LocalPath);

			this.FolderAttributes = new StorageFolderAttributes();

			// Drops the first path segment and rejoins the rest with '/', so "/photos/2020/jan/"
			// becomes "2020/jan".
			this.Path = string.Join("/", directory.Uri.LocalPath.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Skip(1));
		}

		public CloudBlobDirectory Directory { get; }

		#region Implementation of IDestinationItemInfo

		public DestinationItemType ItemType { get; }

		public string Name { get; }

		public IDestinationFolderAttributes FolderAttributes { get; }

		public string Path { get; }

		private static string GetFolderName(string path)
		{
			return !string.IsNullOrEmpty(path) ? path.Split(StorageFileHandler.PathSeparators, System.StringSplitOptions.RemoveEmptyEntries).LastOrDefault() : string.Empty;
		}

		public override string ToString()
		{
			return "Path: " + this.Path + "; Name: " + this.Name;
		}

		#endregion
	}
}
