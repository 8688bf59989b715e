using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Compression
{
	/// <summary>
	/// How hard a backup is compressed, from storing only to the highest level. The second set of
	/// names (Fast, Normal, Normal1, Maximum) are the same levels under the names the converters
	/// also use.
	/// </summary>
	[DataContract]
	public enum CompressionLevel : byte
	{
		[EnumMember]
		Store = 0,

		[EnumMember]
		NormalFast = 1,

		[EnumMember]
		NormalNormal = 2,

		[EnumMember]
		NormalUltra = 3,

		Fast = Store,

		Normal = NormalFast,

		Normal1 = NormalNormal,

		Maximum = NormalUltra
	}
}
