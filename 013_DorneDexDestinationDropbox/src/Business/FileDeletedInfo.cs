/*
 * Maps the metadata fields of a file entry returned by the service and serves as the base for
 * DropboxFileInfo.
 */
using System;
using RestSharp.Deserializers;
using FenbeVex.NetFx.Serialization;

namespace DorneDex.Destination.Dropbox.Business
{
	public class FileDeletedInfo : ResponseData
	{
		[XmlName("size")]
		public string Size { get; set; }

		[XmlName("thumb_exists")]
		public bool ThumbExists { get; set; }

		/// <summary>
		/// FileInfoRequest reads this to return no data for deleted entries unless IncludeDeleted
		/// is set.
		/// </summary>
		[XmlName("is_deleted")]
		public bool IsDeleted { get; set; }

		[XmlName("rev")]
		public string Rev { get; set; }

		/// <summary>
		/// FileDownloadRequest uses this numeric size, not the Size string, as the total in its
		/// progress and error events.
		/// </summary>
		[XmlName("bytes")]
        [DeserializeAs(Content = true)]
		public long Bytes { get; set; }

		[XmlName("modified")]
		public DateTime Modified { get; set; }

		[XmlName("path")]
		public string Path { get; set; }

		[XmlName("is_dir")]
		public string IsDir { get; set; }

		[XmlName("icon")]
		public string Icon { get; set; }

		[XmlName("root")]
		public string Root { get; set; }
        
        [XmlName("mime_type")]
		public string MimeType { get; set; }

		[XmlName("revision")]
		public int Revision { get; set; }
	}
}
