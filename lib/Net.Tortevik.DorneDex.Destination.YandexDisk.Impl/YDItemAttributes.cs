using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>The times Yandex Disk keeps for a file or folder, in local time.</summary>
	public class YDItemAttributes : IDestinationFileAttributes, IDestinationFolderAttributes
	{
		public YDItemAttributes(DateTime? createdAt, DateTime? modifiedAt)
		{
			CreatedDateTime = createdAt?.ToLocalTime() ?? DateTime.MinValue;
			UpdatedDateTime = modifiedAt?.ToLocalTime() ?? CreatedDateTime;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
