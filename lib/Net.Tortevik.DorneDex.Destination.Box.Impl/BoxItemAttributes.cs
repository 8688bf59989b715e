using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>The times Box keeps for a file or folder, in local time.</summary>
	public class BoxItemAttributes : IDestinationFileAttributes, IDestinationFolderAttributes
	{
		public BoxItemAttributes(DateTime? createdAt, DateTime? modifiedAt)
		{
			CreatedDateTime = createdAt?.ToLocalTime() ?? DateTime.MinValue;
			UpdatedDateTime = modifiedAt?.ToLocalTime() ?? CreatedDateTime;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
