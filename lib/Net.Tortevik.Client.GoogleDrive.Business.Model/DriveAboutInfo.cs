using System.Collections.Generic;

namespace Net.Tortevik.Client.GoogleDrive.Business.Model
{
	/// <summary>
	/// The account's drive (the API's "about" resource): its owner's name, the root folder's id,
	/// the quota (QuotaType LIMITED or UNLIMITED) and the largest upload per file type.
	/// </summary>
	public class DriveAboutInfo
	{
		public string Name { get; set; }

		public string RootFolderId { get; set; }

		public string QuotaType { get; set; }

		public long QuotaBytesTotal { get; set; }

		public long QuotaBytesUsed { get; set; }

		public long QuotaBytesUsedAggregate { get; set; }

		public long QuotaBytesUsedInTrash { get; set; }

		public List<DriveMaxUploadSizeInfo> MaxUploadSizes { get; set; }
	}
}
