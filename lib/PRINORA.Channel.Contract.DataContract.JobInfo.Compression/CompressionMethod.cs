using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Compression
{
	/// <summary>
	/// The archive a backup is packed into and by which engine: zip by the product's own engine
	/// (Tortevik) or the standard zip one, 7-Zip (LZMA, LZMA2), or a command-line program.
	/// </summary>
	[DataContract]
	public enum CompressionMethod : byte
	{
		[EnumMember]
		Zip = 0,

		[EnumMember]
		SevenZip = 1,

		[EnumMember]
		Program = 2,

		[EnumMember]
		Tortevik = 3,

		[EnumMember]
		StandardZip = 4,

		[EnumMember]
		Deflate = 5,

		[EnumMember]
		Lzma = 6,

		[EnumMember]
		Lzma2 = 7,

		/// <summary>Zip by the Xceed engine, which the desktop may still send; taken as Zip.</summary>
		[EnumMember]
		XceedZip = 8
	}
}
