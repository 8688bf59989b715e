using System;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Tools.Security;

namespace Net.Tortevik.DorneDex.Tools.CheckSumm
{
	/// <summary>
	/// A local file and its MD5 (lowercase hex), computed once, on first read.
	/// </summary>
	public class FileInfoHash
	{
		/// <summary>
		/// Lazy uses its default thread-safe mode, so concurrent first reads hash the file once. If
		/// hashing throws (missing or locked file), Lazy caches that exception and every later Md5
		/// read rethrows it.
		/// </summary>
		private readonly Lazy<string> _md5;

		public FileInfoHash(FileInfo fileInfo)
		{
			FileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
			_md5 = new Lazy<string>(() => ComputeMd5(FileInfo.FullName));
		}

		public FileInfo FileInfo { get; }

		public string Name => FileInfo.Name;

		public string FullName => FileInfo.FullName;

		public long Length => FileInfo.Length;

		/// <summary>
		/// File.Exists checks the disk on each call. FileInfo.Exists would return the state cached
		/// when the FileInfo was created or last refreshed.
		/// </summary>
		public bool Exists => File.Exists(FileInfo.FullName);

		public string Md5 => _md5.Value;

		public void Delete() => FileInfo.Delete();

		public static string ComputeMd5(string path)
		{
			// FileShare.Read lets other readers keep the file open. Each hash byte becomes two
			// lowercase hex digits, e.g. 0x0A gives "0a".
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 81920))
			using (var md5 = CustomMD5.Create())
				return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
		}

		public override string ToString() => FileInfo.FullName;
	}
}
