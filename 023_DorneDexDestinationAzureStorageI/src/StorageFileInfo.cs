/*
 * Describes one block blob as a destination file. The constructor reads the name, length, MD5 and
 * attributes from the blob's properties once, and the getters return those captured values
 * afterwards.
 */
using System.Linq;

using Microsoft.Azure.Storage.Blob;

using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage.Impl
{
	public class StorageFileInfo : IDestinationFileInfo
	{
		public StorageFileInfo(CloudBlockBlob cloudBlob)
		{
			this.CloudBlob = cloudBlob;
			this.ItemType = DestinationItemType.File;
			this.Name = GetFileName(cloudBlob.Name);

			this.FileAttributes = new StorageFileAttributes(cloudBlob.Properties);

			this.Length = cloudBlob.Properties.Length;
			this.Md5Hash = cloudBlob.Properties.ContentMD5;
		}

		public CloudBlockBlob CloudBlob { get; }

		#region Implementation of IDestinationFileInfo

		public DestinationItemType ItemType { get; }

		public string Name { get; }

		public IDestinationFileAttributes FileAttributes { get; }

		public long Length { get; }

		/// <summary>
		/// No per-file identifier is exposed, so callers always get an empty string.
		/// </summary>
		public string Id => string.Empty;

		public string Md5Hash { get; }

		private static string GetFileName(string path)
		{
			// Keeps only the last non-empty segment after splitting on the handler's separators,
			// so "a/b/c.txt" yields "c.txt" when '/' is among them; a null or empty path gives an
			// empty name.
			return !string.IsNullOrEmpty(path) ? path.Split(StorageFileHandler.PathSeparators, System.StringSplitOptions.RemoveEmptyEntries).LastOrDefault() : string.Empty;
		}

		#endregion
	}
}
