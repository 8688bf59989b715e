using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Defs.Communication;

namespace PRINORA.Channel.Contract.DataContract.Proxy
{
	/// <summary>The (socket) proxy for SFTP connections: on or off, its kind, address and port, the account, whether local addresses bypass it, and the local ports to use.</summary>
	[DataContract]
	public class SftpProxySettingsInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public SocketProxyType FtpProxyType { get; set; }

		[DataMember]
		public string Address { get; set; }

		[DataMember]
		public int Port { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public bool Bypass { get; set; }

		[DataMember]
		public PortRangeType PortRangeType { get; set; }

		[DataMember]
		public int? LocalPort { get; set; }

		[DataMember]
		public int? MinPort { get; set; }

		[DataMember]
		public int? MaxPort { get; set; }
	}
}
