using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>Exposes the settings of an FtpConfiguration through the shared base class.</summary>
	public class FtpConfigurationInfo : ConfigurationInfoBase<FtpConfiguration>
	{
		public FtpConfigurationInfo(FtpConfiguration configuration)
			: base(configuration)
		{
		}
	}
}
