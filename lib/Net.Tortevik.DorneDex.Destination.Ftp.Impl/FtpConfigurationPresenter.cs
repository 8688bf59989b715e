using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>Names an FTP configuration by its server ("ftp://host:port", "sftp://host:port").</summary>
	public class FtpConfigurationPresenter : ConfigurationPresenterBase
	{
		public FtpConfigurationPresenter(IConfiguration configuration)
			: base(configuration)
		{
		}

		protected override string DoCreateName()
		{
			var config = (FtpConfiguration)Configuration;
			return (config.Protocol == FtpProtocol.Ssh ? "sftp://" : "ftp://") + config.HostName + ":" + config.Port;
		}

		protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
		{
			var path = jobDestinationInfo?.Path;
			return string.IsNullOrEmpty(path) ? DoCreateName() : DoCreateName() + "/" + path.TrimStart('/');
		}
	}
}
