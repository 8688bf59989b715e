using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Compression
{
	/// <summary>How an encrypted archive is encrypted; the numbers are those of the archive library's methods.</summary>
	[DataContract]
	public enum EncryptionMethod : byte
	{
		[EnumMember]
		StandardZip = 0,

		[EnumMember]
		Aes = 1,

		[EnumMember]
		Aes128 = 2,

		[EnumMember]
		Aes256 = 3
	}
}
