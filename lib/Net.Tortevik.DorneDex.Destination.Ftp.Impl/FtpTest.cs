using System.Collections.Generic;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>
	/// The connection test of an FTP destination: log in, open the job's folder, store and delete a file there;
	/// an SFTP server's key fingerprint is reported as "ServerPublicKeyFingerprint".
	/// </summary>
	public class FtpTest : TestBase
	{
		public FtpTest(IDestination destination)
			: base(destination)
		{
		}

		protected override TestResult DoRun(Dictionary<string, string> parameters)
		{
			var result = base.DoRun(parameters);
			var fingerprint = (Destination.Connection as FtpConnection)?.ServerFingerprint;
			if (fingerprint != null)
				result.Data["ServerPublicKeyFingerprint"] = fingerprint;
			return result;
		}
	}
}
