using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.Files
{
	public static class FileUtil
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

		public static bool FileExists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

		/// <summary>
		/// The length of the file as it is on disk now (the FileInfo is read again first).
		/// </summary>
		public static long ReadFileLength(FileInfo fileInfo)
		{
			fileInfo.Refresh();
			return fileInfo.Length;
		}

		/// <summary>
		/// Deletes what the folder holds, keeping the folder; what cannot be deleted is left and
		/// logged. False when something was left or the folder does not exist.
		/// </summary>
		public static bool TryClearDirectory(string path)
		{
			var directory = new DirectoryInfo(path);
			if (!directory.Exists)
				return false;

			var cleared = true;
			foreach (var entry in directory.EnumerateFileSystemInfos())
			{
				try
				{
					if (entry is DirectoryInfo folder)
						folder.Delete(true);
					else
					{
						entry.Attributes = FileAttributes.Normal;
						entry.Delete();
					}
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					Log.Warn(e, "{0}. Not deleted: \"{1}\".", nameof(TryClearDirectory), entry.FullName);
					cleared = false;
				}
			}
			return cleared;
		}

		/// <summary>
		/// Drops the file's or folder's own access rules so it takes those of its parent folder
		/// (Windows only; elsewhere the rights already follow the parent's owner and mode).
		/// </summary>
		public static void InheritParentPermissions(string path)
		{
			if (!IsWindows)
				return;

			if (Directory.Exists(path))
			{
				var security = new DirectorySecurity();
				security.SetAccessRuleProtection(false, false);
				Directory.SetAccessControl(path, security);
			}
			else
			{
				var security = new FileSecurity();
				security.SetAccessRuleProtection(false, false);
				File.SetAccessControl(path, security);
			}
		}

		/// <summary>
		/// Gives folder <paramref name="targetPath"/> the access rules of folder
		/// <paramref name="sourcePath"/> (Windows only).
		/// </summary>
		public static void InheritPermissionsAsCopy(string targetPath, string sourcePath)
		{
			if (!IsWindows)
				return;

			var security = Directory.GetAccessControl(sourcePath);
			security.SetAccessRuleProtection(true, true);
			Directory.SetAccessControl(targetPath, security);
		}

		/// <summary>
		/// Gives folder <paramref name="target"/> the access rules of folder
		/// <paramref name="source"/> (Windows only).
		/// </summary>
		public static void InheritPermissionsAsCopy(DirectoryInfo target, DirectoryInfo source)
		{
			InheritPermissionsAsCopy(target.FullName, source.FullName);
		}

		/// <summary>
		/// The SHA-512 of the file, as lowercase hex.
		/// </summary>
		public static string GetFileSHA512(string path)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 81920))
			using (var sha = SHA512.Create())
				return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
		}
	}
}
