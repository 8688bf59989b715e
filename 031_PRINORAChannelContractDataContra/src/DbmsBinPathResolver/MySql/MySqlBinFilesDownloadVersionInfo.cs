/*
 * Data contract describing one downloadable MySQL binaries package: its name, download and license
 * URLs, and archive and unpacked sizes in bytes.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql
{
	[DataContract]
	public class MySqlBinFilesDownloadVersionInfo
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string DownloadUrl { get; set; }

		[DataMember]
		public long ArchiveSizeBytes { get; set; }

		[DataMember]
		public long UnpackedSizeBytes { get; set; }

		[DataMember]
		public string LicenseUrl { get; set; }

		public override string ToString()
		{
			// Sizes and LicenseUrl are left out of this text.
			return "Name: \"" + this.Name + "\"; DownloadUrl: \"" + this.DownloadUrl + "\"";
		}
	}
}
