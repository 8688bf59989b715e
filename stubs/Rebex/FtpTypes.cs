// Stand-in for Rebex.Net's FTP/SFTP enums and listing items (Rebex is a paid package NuGet does not
// serve): only what the product's FTP destination and its settings read.
using System;
using System.Collections.Generic;

namespace Rebex.Net
{
	/// <summary>How an FTP connection is secured: not, by AUTH TLS after connecting, or TLS from the start.</summary>
	public enum FtpSslMode
	{
		None = 0,
		Explicit = 1,
		Implicit = 2
	}

	/// <summary>SSH server key algorithms, as flags (the product's settings keep the same values).</summary>
	[Flags]
	public enum SshHostKeyAlgorithm
	{
		None = 0,
		RSA = 1,
		DSS = 2,
		ECDsaNistP256 = 4,
		ECDsaNistP384 = 8,
		ECDsaNistP521 = 16,
		ED25519 = 32
	}

	/// <summary>One entry of a remote folder's listing.</summary>
	public class FileSystemItem
	{
		public FileSystemItem(string name, bool isDirectory, long length, DateTime? lastWriteTime)
		{
			Name = name;
			IsDirectory = isDirectory;
			Length = length;
			LastWriteTime = lastWriteTime;
		}

		public string Name { get; }

		public bool IsDirectory { get; }

		public bool IsFile => !IsDirectory;

		public long Length { get; }

		public DateTime? LastWriteTime { get; }
	}

	public class FileSystemItemCollection : List<FileSystemItem>
	{
		public FileSystemItemCollection(IEnumerable<FileSystemItem> items)
			: base(items)
		{
		}
	}

	/// <summary>What FTP and SFTP clients share: the product's FTP destination works through it.</summary>
	public interface IFtp : IDisposable
	{
		bool IsConnected { get; }

		/// <summary>Milliseconds a command may wait for the server.</summary>
		int Timeout { get; set; }

		void Login(string userName, string password);

		void Disconnect();

		bool DirectoryExists(string path);

		bool FileExists(string path);

		void CreateDirectory(string path);

		long GetFileLength(string path);

		FileSystemItemCollection GetItems(string path);

		/// <summary>Stores a local file under the remote path (replacing it); gives the bytes sent.</summary>
		long PutFile(string localPath, string remotePath);

		/// <summary>Reads a remote file into the stream from the given offset; gives the bytes read.</summary>
		long GetFile(string remotePath, System.IO.Stream output, long remoteOffset);

		void DeleteFile(string path);
	}

	/// <summary>A failed FTP or SFTP command or connection.</summary>
	public class NetworkSessionException : Exception
	{
		public NetworkSessionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
