// Stand-in for Rebex's SMTP client (Rebex.Net.Smtp, a paid package NuGet does not serve): only the
// members the service's mail sender calls; the real work is handed on to MailKit's SmtpClient.
using System;
using System.Linq;
using MailKit.Security;

namespace Rebex.Net
{
	/// <summary>How the SMTP session is secured: none, TLS from the start, or STARTTLS after connecting.</summary>
	public enum SslMode
	{
		None,
		Implicit,
		Explicit
	}

	[Flags]
	public enum TlsVersion
	{
		None = 0,
		TLS10 = 1,
		TLS11 = 2,
		TLS12 = 4,
		TLS13 = 8
	}

	[Flags]
	public enum TlsCipherSuite : long
	{
		None = 0,
		All = -1
	}

	[Flags]
	public enum DeliveryStatusNotificationConditions
	{
		None = 0,
		Success = 1,
		Failure = 2,
		Delay = 4
	}

	/// <summary>TLS settings of a session.</summary>
	public class TlsSettings
	{
		public TlsCipherSuite SslAllowedSuites { get; set; } = TlsCipherSuite.All;
		public TlsVersion SslAllowedVersions { get; set; } = TlsVersion.TLS12;
		public bool SslAcceptAllCertificates { get; set; }
		public string SslServerName { get; set; }
	}

	public class Smtp : IDisposable
	{
		private readonly MailKit.Net.Smtp.SmtpClient _client = new MailKit.Net.Smtp.SmtpClient();

		public TlsSettings Settings { get; } = new TlsSettings();

		public DeliveryStatusNotificationConditions DeliveryStatusNotificationConditions { get; set; }

		public bool IsConnected => _client.IsConnected;

		public void Connect(string serverName, int serverPort, SslMode security)
		{
			var options = security == SslMode.Implicit ? SecureSocketOptions.SslOnConnect
				: security == SslMode.Explicit ? SecureSocketOptions.StartTls
				: SecureSocketOptions.None;
			var protocols = System.Security.Authentication.SslProtocols.None;
			if ((Settings.SslAllowedVersions & TlsVersion.TLS10) != 0) protocols |= System.Security.Authentication.SslProtocols.Tls;
			if ((Settings.SslAllowedVersions & TlsVersion.TLS11) != 0) protocols |= System.Security.Authentication.SslProtocols.Tls11;
			if ((Settings.SslAllowedVersions & TlsVersion.TLS12) != 0) protocols |= System.Security.Authentication.SslProtocols.Tls12;
			_client.SslProtocols = protocols;
			if (Settings.SslAcceptAllCertificates)
				_client.ServerCertificateValidationCallback = (s, c, h, e) => true;
			_client.Connect(serverName, serverPort, options);
		}

		/// <summary>The names of the login methods the server offers (empty before connecting).</summary>
		public string[] GetSupportedAuthenticationMethods()
		{
			return _client.IsConnected ? _client.AuthenticationMechanisms.ToArray() : new string[0];
		}

		public void Login(string userName, string password)
		{
			_client.Authenticate(userName, password ?? string.Empty);
		}

		public void Send(Rebex.Mail.MailMessage mail)
		{
			_client.Send(mail.ToMimeMessage());
		}

		public void Disconnect()
		{
			if (_client.IsConnected)
				_client.Disconnect(true);
		}

		public void Dispose()
		{
			_client.Dispose();
		}
	}
}
