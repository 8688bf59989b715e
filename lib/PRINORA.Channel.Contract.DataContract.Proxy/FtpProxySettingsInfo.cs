using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Defs.Communication;

namespace PRINORA.Channel.Contract.DataContract.Proxy
{
	/// <summary>The proxy for FTP connections: on or off, its kind, address and port, the account, and whether local addresses bypass it.</summary>
	[DataContract]
	public class FtpProxySettingsInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public FtpProxyType FtpProxyType { get; set; }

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
	}
}
