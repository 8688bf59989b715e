namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>The protocol of an FTP destination: FTP (plain or over TLS, see FtpConfiguration.SslMode) or SFTP over SSH.</summary>
	public enum FtpProtocol : byte
	{
		Ftp = 0,
		Ssh = 1
	}
}
