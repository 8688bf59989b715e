using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Net.Tortevik.DorneDex.Defs.Communication;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>
	/// A TCP connection to a server through the proxy of the FTP or socket (SFTP) connection
	/// settings: SOCKS 4, 4a and 5 (with user name and password when given) and HTTP CONNECT (with
	/// basic authentication when given); FTP proxies (SITE, USER, OPEN) are FTP servers themselves
	/// and are reached directly. Without settings (or with no proxy type) the server is reached
	/// directly. Used to check proxy settings before they are saved.
	/// </summary>
	public static class FtpProxyTunnel
	{
		/// <summary>Milliseconds the proxy and the server may take to answer.</summary>
		public const int Timeout = 30000;

		/// <summary>Opens the connection to host:port through a SOCKS or HTTP proxy (or directly).</summary>
		public static TcpClient Connect(string host, int port, string proxyHost, int proxyPort, int proxyType, UserCredentials credentials)
		{
			// An empty host is rejected before a socket is made, so nothing needs closing.
			if (string.IsNullOrEmpty(host)) throw new ArgumentException("The server's name is not set.", nameof(host));
			// The connection is direct for proxy type 0 or when no proxy host is set; otherwise
			// the TCP connection goes to the proxy, and the handshake below asks it for host:port.
			var direct = proxyType == 0 || string.IsNullOrEmpty(proxyHost);
			var client = new TcpClient { ReceiveTimeout = Timeout, SendTimeout = Timeout };
			try
			{
				client.Connect(direct ? host : proxyHost, direct ? port : proxyPort);
				if (!direct)
				{
					var stream = client.GetStream();
					switch (proxyType)
					{
						case 1: Socks4(stream, host, port, credentials, false); break;
						case 2: Socks4(stream, host, port, credentials, true); break;
						case 3: Socks5(stream, host, port, credentials); break;
						case 4: HttpConnect(stream, host, port, credentials); break;
						// Any other type with a proxy host set throws, and the catch below closes
						// the socket.
						default: throw new NotSupportedException($"The proxy type {proxyType} is not a socket proxy.");
					}
				}
				return client;
			}
			catch
			{
				// Closing on any failure keeps a half-opened proxy connection from being left
				// behind.
				client.Close();
				throw;
			}
		}

		/// <summary>The first line the server sends (its greeting).</summary>
		public static string ReadLine(Stream stream)
		{
			// Reads up to the next LF and drops every CR. Each byte becomes one char, so only
			// single-byte text comes back unchanged.
			var line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r') line.Append((char)b);
				// Stops after 4097 characters; the rest of that line stays in the stream.
				if (line.Length > 4096) break;
			}
			// An empty line is returned only when a LF was read. End of stream before any byte is
			// an error.
			if (b < 0 && line.Length == 0)
				throw new IOException("The connection was closed before the server answered.");
			return line.ToString();
		}

		private static void Socks4(Stream stream, string host, int port, UserCredentials credentials, bool remoteResolve)
		{
			var request = new MemoryStream();
			// SOCKS 4 CONNECT: version 4, command 1, then the port high byte first (8080 gives
			// 0x1F 0x90).
			request.WriteByte(4);
			request.WriteByte(1);
			request.WriteByte((byte)(port >> 8));
			request.WriteByte((byte)port);
			byte[] address;
			if (remoteResolve && !IPAddress.TryParse(host, out _))
				address = new byte[] { 0, 0, 0, 1 };
			else
				address = ResolveIPv4(host).GetAddressBytes();
			request.Write(address, 0, 4);
			var user = Encoding.ASCII.GetBytes(credentials?.UserName ?? string.Empty);
			request.Write(user, 0, user.Length);
			request.WriteByte(0);
			// A zero first byte marks a 4a request, so only then is the name appended,
			// NUL-terminated like the user.
			if (address[0] == 0)
			{
				var name = Encoding.ASCII.GetBytes(host);
				request.Write(name, 0, name.Length);
				request.WriteByte(0);
			}
			Write(stream, request.ToArray());
			// The reply is always 8 bytes. 0x5A in its second byte means the request was granted.
			var reply = Read(stream, 8);
			if (reply[1] != 0x5A)
				throw new IOException($"The SOCKS 4 proxy refused the connection (code {reply[1]}).");
		}

		private static void Socks5(Stream stream, string host, int port, UserCredentials credentials)
		{
			var withPassword = !string.IsNullOrEmpty(credentials?.UserName);
			// The greeting offers "no authentication" (0), plus "user name and password" (2) when
			// a user name is set.
			Write(stream, withPassword ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
			var method = Read(stream, 2);
			// 0xFF means the proxy accepts none of the offered methods.
			if (method[0] != 5 || method[1] == 0xFF)
				throw new IOException("The SOCKS 5 proxy accepts none of the authentication methods.");
			if (method[1] == 2)
			{
				if (!withPassword)
					throw new IOException("The SOCKS 5 proxy asks for a user name and password.");
				var user = Encoding.UTF8.GetBytes(credentials.UserName);
				var password = Encoding.UTF8.GetBytes(credentials.Password ?? string.Empty);
				var auth = new MemoryStream();
				// User name and password sub-negotiation, version 1. Each length goes in a single
				// byte.
				auth.WriteByte(1);
				auth.WriteByte((byte)user.Length);
				auth.Write(user, 0, user.Length);
				auth.WriteByte((byte)password.Length);
				auth.Write(password, 0, password.Length);
				Write(stream, auth.ToArray());
				if (Read(stream, 2)[1] != 0)
					throw new IOException("The SOCKS 5 proxy refused the user name or password.");
			}
			var request = new MemoryStream();
			request.Write(new byte[] { 5, 1, 0 }, 0, 3);
			// Literal IPv6 uses address type 4 (16 bytes), literal IPv4 uses type 1 (4 bytes), and
			// a name uses type 3 with a length byte, resolved by the proxy.
			if (IPAddress.TryParse(host, out var ip))
			{
				request.WriteByte(ip.AddressFamily == AddressFamily.InterNetworkV6 ? (byte)4 : (byte)1);
				var bytes = ip.GetAddressBytes();
				request.Write(bytes, 0, bytes.Length);
			}
			else
			{
				var name = Encoding.ASCII.GetBytes(host);
				request.WriteByte(3);
				request.WriteByte((byte)name.Length);
				request.Write(name, 0, name.Length);
			}
			request.WriteByte((byte)(port >> 8));
			request.WriteByte((byte)port);
			Write(stream, request.ToArray());
			var reply = Read(stream, 4);
			if (reply[1] != 0)
				throw new IOException($"The SOCKS 5 proxy refused the connection (code {reply[1]}).");
			// The bound address in the reply is read and dropped so that the stream starts at the
			// server's first byte. For IPv4 that is 4 + 4 + 2 = 10 bytes in all.
			var length = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : Read(stream, 1)[0];
			Read(stream, length + 2);
		}

		private static void HttpConnect(Stream stream, string host, int port, UserCredentials credentials)
		{
			var request = new StringBuilder();
			// The Host header repeats the target, as HTTP/1.1 asks for.
			request.Append($"CONNECT {host}:{port} HTTP/1.1\r\nHost: {host}:{port}\r\n");
			if (!string.IsNullOrEmpty(credentials?.UserName))
			{
				var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials.UserName + ":" + credentials.Password));
				request.Append($"Proxy-Authorization: Basic {token}\r\n");
			}
			request.Append("\r\n");
			Write(stream, Encoding.ASCII.GetBytes(request.ToString()));
			var status = ReadLine(stream);
			var parts = status.Split(' ');
			// A status line such as "HTTP/1.1 200 Connection established" passes; any code that is
			// not a three-digit 2xx is refused.
			if (parts.Length < 2 || parts[1].Length != 3 || parts[1][0] != '2')
				throw new IOException($"The HTTP proxy refused the connection: \"{status}\".");
			// Header lines are skipped up to the empty line, so the tunnel starts right after it.
			while (ReadLine(stream).Length > 0)
			{
			}
		}

		/// <summary>
		/// SOCKS 4 carries only a 4-byte address, so the first IPv4 address found is taken.
		/// </summary>
		private static IPAddress ResolveIPv4(string host)
		{
			if (IPAddress.TryParse(host, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork)
				return ip;
			foreach (var address in Dns.GetHostAddresses(host))
			{
				if (address.AddressFamily == AddressFamily.InterNetwork)
					return address;
			}
			throw new IOException($"The server \"{host}\" has no IPv4 address for a SOCKS 4 proxy.");
		}

		private static void Write(Stream stream, byte[] data)
		{
			stream.Write(data, 0, data.Length);
			// Flushing sends the request before the reply is awaited.
			stream.Flush();
		}

		private static byte[] Read(Stream stream, int count)
		{
			var data = new byte[count];
			var offset = 0;
			// Stream.Read may return fewer bytes than asked, so it loops until count bytes have
			// come. A return of 0 means the peer closed the connection.
			while (offset < count)
			{
				var read = stream.Read(data, offset, count - offset);
				if (read <= 0)
					throw new IOException("The proxy closed the connection.");
				offset += read;
			}
			return data;
		}
	}
}
