using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Ftp
{
	/// <summary>An FTP or SFTP destination: the account and the server's settings.</summary>
	[DataContract]
	public class JobDestinationFtpInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public FtpAccessInfo FtpAccessInfo { get; set; }

		[DataMember]
		public FtpDestinationSettingsInfo FtpDestinationSettingsInfo { get; set; }
	}
}
