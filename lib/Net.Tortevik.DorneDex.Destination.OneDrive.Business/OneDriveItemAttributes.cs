using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Business
{
	/// <summary>When a drive item was created and last changed.</summary>
	public class OneDriveItemAttributes : IDestinationFileAttributes, IDestinationFolderAttributes
	{
		/// <summary>
		/// One object serves as both the file and the folder attributes.
		/// </summary>
		public OneDriveItemAttributes(DateTime createdDateTime, DateTime updatedDateTime)
		{
			CreatedDateTime = createdDateTime;
			UpdatedDateTime = updatedDateTime;
		}

		public DateTime CreatedDateTime { get; }

		public DateTime UpdatedDateTime { get; }
	}
}
