/*
 * Extends the file metadata with remote path, local path and optional local size fields mapped
 * from the response.
 */
using FenbeVex.NetFx.Serialization;

namespace DorneDex.Destination.Dropbox.Business
{
	public class DropboxFileInfo : FileDeletedInfo
	{
        #region public members

        [XmlName("path")]
		public string RemotePath { get; set; }

		[XmlName("local_path")]
		public string LocalPath { get; set; }

		[XmlName("local_size")]
		public long? LocalSize { get; set; }

		#endregion
	}
}
