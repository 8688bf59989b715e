using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Proxy
{
	/// <summary>The proxies of the web, FTP and SFTP connections, and whether web requests expect a 100-Continue answer.</summary>
	[DataContract]
	public class ProxySettingsInfo
	{
		[DataMember]
		public WebProxySettingsInfo WebProxySettingsInfo { get; set; }

		[DataMember]
		public FtpProxySettingsInfo FtpProxySettingsInfo { get; set; }

		[DataMember]
		public SftpProxySettingsInfo SftpProxySettingsInfo { get; set; }

		[DataMember]
		public bool Expect100Continue { get; set; }
	}
}
