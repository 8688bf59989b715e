using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// The SSH host key algorithm an SFTP destination prefers; the numbers are those of the
	/// service's FTP settings (cast through a byte).
	/// </summary>
	[DataContract]
	public enum SshHostKeyAlgorithm : byte
	{
		[EnumMember]
		None = 0,

		[EnumMember]
		RSA = 1,

		[EnumMember]
		DSS = 2,

		[EnumMember]
		ECDsaNistP256 = 4,

		[EnumMember]
		ECDsaNistP384 = 8,

		[EnumMember]
		ECDsaNistP521 = 16,

		[EnumMember]
		ED25519 = 32
	}
}
