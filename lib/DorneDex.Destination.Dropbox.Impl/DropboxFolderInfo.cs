using Dropbox.Api.Files;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
	/// <summary>
	/// A folder, from its path alone (the root is the empty path) or from the Dropbox API's
	/// description; Dropbox keeps no times of folders, so FolderAttributes stays null.
	/// </summary>
	public class DropboxFolderInfo : IDestinationFolderInfo
	{
		private static readonly char[] PathSeparators = { '/', '\\' };

		public DropboxFolderInfo(string path)
		{
			Path = path ?? string.Empty;
			Name = FileHandlerBase.ExtractFileName(Path, PathSeparators);
		}

		public DropboxFolderInfo(FolderMetadata metadata)
			: this(metadata.PathDisplay ?? metadata.PathLower)
		{
			Id = metadata.Id;
		}

		public string Path { get; }

		public string Name { get; }

		public string Id { get; }

		public IDestinationFolderAttributes FolderAttributes => null;

		public DestinationItemType ItemType => DestinationItemType.Folder;

		public override string ToString()
		{
			return Path;
		}
	}
}
