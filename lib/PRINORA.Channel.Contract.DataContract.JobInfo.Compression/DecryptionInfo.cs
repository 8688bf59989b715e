using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Compression
{
	/// <summary>Whether a backup to restore is decrypted, and with which password.</summary>
	[DataContract]
	public class DecryptionInfo
	{
		[DataMember]
		public bool IsDecryptionEnabled { get; set; }

		[DataMember]
		public string Password { get; set; }
	}
}
