using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>The FTP/FTPS/SFTP destination: builds its connection, file handler and test.</summary>
	public class FtpDestination : DestinationBase
	{
		public FtpDestination(IConfiguration configuration)
			: base(configuration)
		{
		}

		public override string Name => Strings.Wc_FtpDestinationName;

		/// <summary>
		/// None: this destination announces no optional features.
		/// </summary>
		public override DestinationFeatureEnum Features => DestinationFeatureEnum.None;

		/// <summary>
		/// Each call gives a new connection; the file handler finds the client through
		/// Destination.Connection.
		/// </summary>
		protected override IConnection DoCreateConnection()
		{
			return new FtpConnection(this);
		}

		protected override IFileHandler DoCreateFileHandler()
		{
			return new FtpFileHandler(this);
		}

		protected override ITest DoCreateTest()
		{
			return new FtpTest(this);
		}
	}
}
