using System.Collections.Generic;

namespace Net.Tortevik.Client.GoogleDrive.Business.Model
{
	/// <summary>The metadata sent with a new file: its title and the folders that hold it.</summary>
	public class DriveFileShortInfo
	{
		public string Title { get; set; }

		public List<DriveParentReferenceInfo> Parents { get; set; }
	}
}
