using System.Collections.Generic;

namespace Net.Tortevik.Client.GoogleDrive.Business.Model
{
	/// <summary>One page of a file list; NextPageToken is empty on the last page.</summary>
	public class DriveFileListInfo
	{
		public List<DriveFileInfo> Items { get; set; }

		public string NextPageToken { get; set; }
	}
}
