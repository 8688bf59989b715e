using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>The times of a remote file or folder: servers give only the last change, which stands for both.</summary>
	public class FtpItemAttributes : IDestinationFileAttributes, IDestinationFolderAttributes
	{
		public FtpItemAttributes(DateTime? lastWriteTime)
		{
			CreatedDateTime = UpdatedDateTime = lastWriteTime ?? DateTime.MinValue;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
