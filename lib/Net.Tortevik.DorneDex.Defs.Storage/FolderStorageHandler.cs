using System;
using System.IO;
using System.Text;

namespace Net.Tortevik.DorneDex.Defs.Storage
{
	/// <summary>
	/// Keeps settings as a folder tree under a root folder: a settings folder is a folder, a value
	/// is a UTF-8 text file named after it (e.g. "Client/Language"), as the watchdog reads
	/// "Client/LastWatchDogUpdateTime".
	/// </summary>
	public class FolderStorageHandler : IStorageHandler
	{
		public FolderStorageHandler(string rootPath)
		{
			if (string.IsNullOrEmpty(rootPath))
				throw new ArgumentNullException(nameof(rootPath));
			RootPath = rootPath;
		}

		public string RootPath { get; }

		public bool IsFolderExists(string path) => Directory.Exists(GetFullPath(path));

		public void CreateFolder(string path) => Directory.CreateDirectory(GetFullPath(path));

		public void DeleteFolder(string path)
		{
			var fullPath = GetFullPath(path);
			if (Directory.Exists(fullPath))
				Directory.Delete(fullPath, true);
		}

		public bool IsValueExists(string path) => File.Exists(ValueFile(path));

		public void DeleteValue(string path)
		{
			var file = ValueFile(path);
			if (File.Exists(file))
				File.Delete(file);
		}

		public void SetString(string path, string value)
		{
			var file = ValueFile(path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, value ?? string.Empty, Encoding.UTF8);
		}

		public string GetString(string path, string defValue)
		{
			var file = ValueFile(path);
			return File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : defValue;
		}

		public string Combine(string path1, string path2)
		{
			if (string.IsNullOrEmpty(path1))
				return path2;
			if (string.IsNullOrEmpty(path2))
				return path1;
			return Path.Combine(path1, path2);
		}

		public void Clear()
		{
			if (Directory.Exists(RootPath))
				Directory.Delete(RootPath, true);
			Directory.CreateDirectory(RootPath);
		}

		/// <summary>
		/// The folder of <paramref name="path"/> on disk; a path that leaves the root is refused.
		/// </summary>
		public string GetFullPath(string path)
		{
			var root = Path.GetFullPath(RootPath);
			var full = Path.GetFullPath(Path.Combine(root, (path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));
			var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
			if (full != root && !full.StartsWith(rootWithSeparator, StringComparison.Ordinal))
				throw new ArgumentException($"The settings path \"{path}\" leaves the settings folder.", nameof(path));
			return full;
		}

		private string ValueFile(string path) => GetFullPath(path);
	}
}
