// Stand-in for Rebex.Net.Ftp (Rebex is a paid package NuGet does not serve): an FTP/FTPS client with
// only the members the product's FTP destination calls, handing the work on to FluentFTP.
using System;
using System.IO;
using System.Linq;
using FluentFTP;

namespace Rebex.Net
{
	public class Ftp : IFtp
	{
		private FtpClient _client;

		public Ftp()
		{
			Passive = true;
			Timeout = 60000;
		}

		/// <summary>Passive mode (the client opens the data connections); active mode when false.</summary>
		public bool Passive { get; set; }

		public int Timeout { get; set; }

		/// <summary>Upload speed limit in KB/s (0: none).</summary>
		public int MaxUploadSpeed { get; set; }

		/// <summary>Accept the server's TLS certificate without a trusted chain (self-signed servers).</summary>
		public bool AcceptAnyCertificate { get; set; }

		public bool IsConnected => _client?.IsConnected == true;

		public void Connect(string serverName, int serverPort, FtpSslMode sslMode)
		{
			_client?.Dispose();
			// Nothing is sent here, unlike Rebex, which connects in Connect; the connection opens
			// in Login, and settings changed after this call are ignored.
			_client = new FtpClient(serverName) { Port = serverPort };
			_client.Config.EncryptionMode = sslMode == FtpSslMode.Explicit ? FtpEncryptionMode.Explicit
				: sslMode == FtpSslMode.Implicit ? FtpEncryptionMode.Implicit : FtpEncryptionMode.None;
			_client.Config.DataConnectionType = Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
			_client.Config.ConnectTimeout = _client.Config.ReadTimeout = _client.Config.DataConnectionConnectTimeout = _client.Config.DataConnectionReadTimeout = Timeout;
			_client.Config.ValidateAnyCertificate = AcceptAnyCertificate;
			_client.Config.UploadRateLimit = (uint)MaxUploadSpeed;
		}

		public void Login(string userName, string password)
		{
			Run(() =>
			{
				_client.Credentials = new System.Net.NetworkCredential(userName, password);
				_client.Connect();
			});
		}

		public void Disconnect()
		{
			if (_client?.IsConnected == true)
				_client.Disconnect();
		}

		public bool DirectoryExists(string path) => Run(() => _client.DirectoryExists(path));

		public bool FileExists(string path) => Run(() => _client.FileExists(path));

		public void CreateDirectory(string path) => Run(() => _client.CreateDirectory(path, true));

		public long GetFileLength(string path) => Run(() => _client.GetFileSize(path));

		public FileSystemItemCollection GetItems(string path)
		{
			return Run(() => new FileSystemItemCollection(_client.GetListing(path)
				.Where(x => x.Type != FtpObjectType.Link)
				.Select(x => new FileSystemItem(x.Name, x.Type == FtpObjectType.Directory, x.Size,
					x.Modified == DateTime.MinValue ? (DateTime?)null : x.Modified))));
		}

		public long PutFile(string localPath, string remotePath)
		{
			return Run(() =>
			{
				var status = _client.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite);
				if (status == FtpStatus.Failed)
					throw new IOException($"Upload of \"{remotePath}\" failed.");
				return new FileInfo(localPath).Length;
			});
		}

		public long GetFile(string remotePath, Stream output, long remoteOffset)
		{
			return Run(() =>
			{
				long start = output.CanSeek ? output.Position : 0;
				if (!_client.DownloadStream(output, remotePath, remoteOffset))
					throw new IOException($"Download of \"{remotePath}\" failed.");
				// Gives 0 for a stream that cannot seek; Rebex returns the bytes transferred.
				return output.CanSeek ? output.Position - start : 0;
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
			catch (Exception e) when (e is FluentFTP.Exceptions.FtpException || e is IOException || e is TimeoutException || e is System.Net.Sockets.SocketException || e is System.Security.Authentication.AuthenticationException)
			{
				throw new NetworkSessionException(e.InnerException?.Message ?? e.Message, e);
			}
		}

		public void Dispose()
		{
			_client?.Dispose();
			_client = null;
		}
	}
}
