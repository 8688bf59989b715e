using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Compression
{
	/// <summary>
	/// How a job packs its backups: whether it compresses, the archive and level, the process
	/// priority, the command line of a compressing program, the largest archive part, and (as an
	/// encryption) whether and how the archive is encrypted.
	/// </summary>
	[DataContract]
	public class CompressionInfo : EncryptionInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public CompressionLevel CompressionLevel { get; set; }

		[DataMember]
		public CompressionMethod CompressionMethod { get; set; }

		[DataMember]
		public CompressionPriority CompressionPriority { get; set; }

		[DataMember]
		public string CommandLine { get; set; }

		/// <summary>The largest part of a split archive, in bytes; none for one file.</summary>
		[DataMember]
		public long? MaxFileSize { get; set; }
	}
}
