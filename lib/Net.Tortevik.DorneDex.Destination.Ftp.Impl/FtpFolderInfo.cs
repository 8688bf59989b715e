using System;
using System.Linq;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>
	/// A remote folder. Its path is the server's: "" is the folder the login starts in, a path
	/// without a leading '/' is below it, one with '/' starts at the server's root.
	/// </summary>
	public class FtpFolderInfo : IDestinationFolderInfo
	{
		public FtpFolderInfo(string path, DateTime? lastWriteTime = null)
		{
			Path = path ?? string.Empty;
			Name = Path.Split('/').LastOrDefault(x => x.Length > 0) ?? string.Empty;
			FolderAttributes = new FtpItemAttributes(lastWriteTime);
		}

		public DestinationItemType ItemType => DestinationItemType.Folder;

		public string Name { get; }

		public string Path { get; }

		public IDestinationFolderAttributes FolderAttributes { get; }

		public override string ToString() => "Path: " + Path;
	}
}
