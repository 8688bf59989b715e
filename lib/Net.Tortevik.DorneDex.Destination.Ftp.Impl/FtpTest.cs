using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>The connection test of an FTP destination: log in, open the job's folder, store and delete a file there.</summary>
	public class FtpTest : TestBase
	{
		public FtpTest(IDestination destination)
			: base(destination)
		{
		}
	}
}
