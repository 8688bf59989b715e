using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Proxy
{
	/// <summary>The proxy for web requests: on or off, its address, the account (or the default credentials), and whether local addresses bypass it.</summary>
	[DataContract]
	public class WebProxySettingsInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public string Address { get; set; }

		[DataMember]
		public bool UseDefaultCredentials { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public bool Bypass { get; set; }
	}
}
