// Stand-in for Rebex.Net.Sftp (Rebex is a paid package NuGet does not serve): an SFTP client with
// only the members the product's FTP destination calls, handing the work on to SSH.NET.
using System;
using System.IO;
using System.Linq;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Rebex.Net
{
	public class Sftp : IFtp
	{
		private string _host;
		private int _port;
		private SftpClient _client;

		public Sftp()
		{
			Timeout = 60000;
		}

		public int Timeout { get; set; }

		public bool IsConnected => _client?.IsConnected == true;

		/// <summary>Raised with the server key's fingerprint; the connection goes on only if a handler accepts it (none: accepted).</summary>
		public event EventHandler<SshFingerprintEventArgs> FingerprintCheck;

		public void Connect(string serverName, int serverPort)
		{
			// Only stored: Rebex connects here, this stub connects in Login, so Timeout and
			// FingerprintCheck can still change until then.
			_host = serverName;
			_port = serverPort;
		}

		public void Login(string userName, string password)
		{
			Open(new ConnectionInfo(_host, _port, userName, new PasswordAuthenticationMethod(userName, password)));
		}

		public void Login(string userName, SshPrivateKey privateKey)
		{
			Open(new ConnectionInfo(_host, _port, userName, new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile)));
		}

		private void Open(ConnectionInfo info)
		{
			info.Timeout = TimeSpan.FromMilliseconds(Timeout);
			_client?.Dispose();
			_client = new SftpClient(info);
			_client.HostKeyReceived += (s, e) =>
			{
				var handler = FingerprintCheck;
				if (handler == null)
					return;
				var args = new SshFingerprintEventArgs(e.FingerPrintMD5);
				handler(this, args);
				e.CanTrust = args.Accept;
			};
			Run(() => _client.Connect());
		}

		public void Disconnect()
		{
			if (_client?.IsConnected == true)
				_client.Disconnect();
		}

		public bool DirectoryExists(string path) => Run(() => _client.Exists(path) && _client.GetAttributes(path).IsDirectory);

		public bool FileExists(string path) => Run(() => _client.Exists(path) && _client.GetAttributes(path).IsRegularFile);

		public void CreateDirectory(string path)
		{
			Run(() =>
			{
				var current = path.StartsWith("/") ? "/" : string.Empty;
				foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					current += part;
					if (!_client.Exists(current))
						_client.CreateDirectory(current);
					current += "/";
				}
			});
		}

		public long GetFileLength(string path) => Run(() => _client.GetAttributes(path).Size);

		public FileSystemItemCollection GetItems(string path)
		{
			return Run(() => new FileSystemItemCollection(_client.ListDirectory(string.IsNullOrEmpty(path) ? "." : path)
				.Where(x => x.Name != "." && x.Name != ".." && (x.IsDirectory || x.IsRegularFile))
				.Select(x => new FileSystemItem(x.Name, x.IsDirectory, x.Length, x.LastWriteTimeUtc))));
		}

		public long PutFile(string localPath, string remotePath)
		{
			return Run(() =>
			{
				using (var input = File.OpenRead(localPath))
				{
					_client.UploadFile(input, remotePath, true);
					return input.Length;
				}
			});
		}

		public long GetFile(string remotePath, Stream output, long remoteOffset)
		{
			return Run(() =>
			{
				using (var input = _client.OpenRead(remotePath))
				{
					input.Seek(remoteOffset, SeekOrigin.Begin);
					long before = output.CanSeek ? output.Position : 0;
					input.CopyTo(output);
					// Gives 0 for a stream that cannot seek; Rebex returns the bytes transferred.
					return output.CanSeek ? output.Position - before : 0;
				}
			});
		}

		public void DeleteFile(string path) => Run(() => _client.DeleteFile(path));

		private void Run(Action action) => Run(() => { action(); return true; });

		private T Run<T>(Func<T> func)
		{
			if (_client == null)
				throw new InvalidOperationException("Not connected.");
			try
			{
				return func();
			}
			catch (Exception e) when (e is SshException || e is IOException || e is System.Net.Sockets.SocketException)
			{
				throw new NetworkSessionException(e.Message, e);
			}
		}

		public void Dispose()
		{
			_client?.Dispose();
			_client = null;
		}
	}
}
