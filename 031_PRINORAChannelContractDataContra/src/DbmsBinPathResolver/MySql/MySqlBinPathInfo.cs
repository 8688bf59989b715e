/*
 * Data contracts reporting whether MySQL binaries were found and where, the downloadable versions
 * and default unpack folder, plus a byte-backed enum naming the two stages of fetching binaries.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql
{
	[DataContract]
	public class MySqlBinPathInfo
	{
		/// <summary>
		/// An unset Status defaults to NotDetected, the enum's zero value.
		/// </summary>
		[DataMember]
		public MySqlBinPathStatus Status { get; set; }

		[DataMember]
		public string DetectedPath { get; set; }

		[DataMember]
		public MySqlBinFilesDownloadVersionInfo[] AvailableVersions { get; set; }

		[DataMember]
		public string DefaultUnpackDirectory { get; set; }

		public override string ToString()
		{
			// A null AvailableVersions prints as an empty count, giving Count: "" rather than 0.
			return nameof(this.Status) + ": \"" + this.Status
				+ "\"; " + nameof(this.DetectedPath) + ": \"" + this.DetectedPath
				+ "\"; " + nameof(this.DefaultUnpackDirectory) + ": \"" + this.DefaultUnpackDirectory
				+ "\"; " + nameof(this.AvailableVersions) + ".Count: \"" + this.AvailableVersions?.Length + "\".";
		}
	}

	[DataContract]
	public enum MySqlBinPathStatus : byte
	{
		[EnumMember]
		NotDetected = 0,

		[EnumMember]
		Detected = 1
	}

	[DataContract]
	public enum MySqlBinFilesDownloadStage : byte
	{
		[EnumMember]
		Downloading = 0,

		[EnumMember]
		Extracting = 1
	}
}
