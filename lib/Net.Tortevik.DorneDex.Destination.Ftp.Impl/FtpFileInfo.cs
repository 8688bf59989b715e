using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>A remote file: its name, the folder it is in, its length and last change.</summary>
	public class FtpFileInfo : IDestinationFileInfo
	{
		public FtpFileInfo(FtpFolderInfo folder, string name, long length, DateTime? lastWriteTime)
		{
			Folder = folder;
			Name = name;
			Length = length;
			FileAttributes = new FtpItemAttributes(lastWriteTime);
		}

		public FtpFolderInfo Folder { get; }

		/// <summary>The path the server knows the file by.</summary>
		public string FullName => FtpFileHandler.CombineRemote(Folder.Path, Name);

		public DestinationItemType ItemType => DestinationItemType.File;

		public string Name { get; }

		public string Id => string.Empty;

		public long Length { get; }

		public IDestinationFileAttributes FileAttributes { get; }

		public override string ToString() => $"{FullName} ({Length})";
	}
}
