using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Compression
{
	/// <summary>Whether a backup is encrypted, how, and with which password.</summary>
	[DataContract]
	[KnownType(typeof(CompressionInfo))]
	public class EncryptionInfo
	{
		[DataMember]
		public bool IsEncryptionEnabled { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public EncryptionMethod EncryptionMethod { get; set; }

		/// <summary>The key length, in bits.</summary>
		[DataMember]
		public int EncryptionStrength { get; set; }
	}
}
