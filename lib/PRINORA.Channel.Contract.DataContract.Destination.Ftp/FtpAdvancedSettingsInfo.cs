using System;
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract.Destination.Ftp
{
	/// <summary>The FTP client's workarounds for servers that need them, and the SSH host key algorithms of an SFTP one.</summary>
	[DataContract]
	public class FtpAdvancedSettingsInfo : ICloneable
	{
		[DataMember]
		public bool ConnectPassiveLater { get; set; }

		[DataMember]
		public bool DisableInvalidPassiveModeAddressWorkaround { get; set; }

		[DataMember]
		public bool EnableControlConnectionFlushing { get; set; }

		[DataMember]
		public bool PauseBeforeUploadClose { get; set; }

		[DataMember]
		public bool UseLargeBuffers { get; set; }

		[DataMember]
		public SshHostKeyAlgorithm PreferedSshHostKeyAlgorithm { get; set; }

		/// <summary>The host key algorithms the client accepts, as the service's FTP settings keep them.</summary>
		[DataMember]
		public string HostKeyAlgorithms { get; set; }

		[DataMember]
		public bool EnableMlst { get; set; }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
