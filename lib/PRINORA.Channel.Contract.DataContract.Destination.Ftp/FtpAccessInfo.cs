using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Network;

namespace PRINORA.Channel.Contract.DataContract.Destination.Ftp
{
	/// <summary>The account of an FTP destination: login, password, or the private key of an SFTP one.</summary>
	[DataContract]
	public class FtpAccessInfo
	{
		[DataMember]
		public AuthenticationMethod AuthenticationMethod { get; set; }

		[DataMember]
		public string Login { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string SshPrivateKey { get; set; }
	}
}
