using System;
using System.IO;
using System.Security.Cryptography;

namespace Net.Tortevik.DorneDex.Tools.CheckSumm
{
	/// <summary>
	/// A local file with its MD5 checksum, computed once on first use, for comparing the file with
	/// its uploaded copy.
	/// </summary>
	public class FileInfoHash
	{
		private readonly Lazy<string> _md5;

		public FileInfoHash(FileInfo fileInfo)
		{
			FileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
			_md5 = new Lazy<string>(ComputeMd5);
		}

		public FileInfo FileInfo { get; }

		/// <summary>
		/// Lowercase hex MD5 of the file content.
		/// </summary>
		public string Md5 => _md5.Value;

		private string ComputeMd5()
		{
			using (var md5 = MD5.Create())
			using (var stream = File.Open(FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
			}
		}

		public override string ToString()
		{
			return FileInfo.FullName;
		}
	}
}
