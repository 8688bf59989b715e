using System;
using System.Collections.Generic;

namespace Net.Tortevik.Client.GoogleDrive.Business.Model
{
	/// <summary>
	/// A file or folder as the Drive API (v2 "files" resource) describes it. Folders have the MIME
	/// type application/vnd.google-apps.folder and no size or checksum.
	/// </summary>
	public class DriveFileInfo
	{
		public string Id { get; set; }

		public string Title { get; set; }

		public string MimeType { get; set; }

		/// <summary>The size in bytes (the API sends it as a string; 0 for folders).</summary>
		public long FileSize { get; set; }

		public string Md5Checksum { get; set; }

		public DateTime? CreatedDate { get; set; }

		public DateTime? ModifiedDate { get; set; }

		public List<DriveParentReferenceInfo> Parents { get; set; }

		public override string ToString()
		{
			return $"Id:{Id}; Title:{Title}; MimeType:{MimeType}; FileSize:{FileSize}";
		}
	}
}
