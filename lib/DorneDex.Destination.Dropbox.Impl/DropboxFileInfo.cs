using System;
using Dropbox.Api.Files;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
	/// <summary>
	/// A stored file as the Dropbox API describes it: its path as shown (Path, FullName), its id,
	/// size, content hash and server modification time.
	/// </summary>
	public class DropboxFileInfo : IDestinationFileInfo
	{
		private static readonly char[] PathSeparators = { '/', '\\' };

		public DropboxFileInfo(FileMetadata metadata)
		{
			Path = metadata.PathDisplay ?? metadata.PathLower;
			Name = metadata.Name ?? FileHandlerBase.ExtractFileName(Path, PathSeparators);
			Id = metadata.Id;
			Length = (long)metadata.Size;
			ContentHash = metadata.ContentHash;
			Modified = DateTime.SpecifyKind(metadata.ServerModified, DateTimeKind.Utc);
			FileAttributes = new DropboxFileAttributes(this);
		}

		public string Path { get; }

		public string FullName => Path;

		public string Name { get; }

		public string Id { get; }

		public long Length { get; }

		public string ContentHash { get; }

		/// <summary>When the server last stored the file (UTC).</summary>
		public DateTime Modified { get; }

		public IDestinationFileAttributes FileAttributes { get; }

		public DestinationItemType ItemType => DestinationItemType.File;

		public override string ToString()
		{
			return Path;
		}
	}
}
