using System.IO;

namespace Net.Tortevik.DorneDex.Tools.Files
{
	/// <summary>
	/// Access-rule helpers of FileUtil for FileInfo and DirectoryInfo (Windows only; elsewhere they
	/// change nothing).
	/// </summary>
	public static class FileSystemInfoExt
	{
		/// <summary>
		/// Drops the file's or folder's own access rules so that it takes those of its parent.
		/// </summary>
		public static void InheritParentPermissions(this FileSystemInfo info)
		{
			FileUtil.InheritParentPermissions(info.FullName);
		}

		/// <summary>
		/// Gives the folder the access rules of folder <paramref name="source"/>.
		/// </summary>
		public static void InheretPermissionsAsCopy(this DirectoryInfo target, DirectoryInfo source)
		{
			FileUtil.InheritPermissionsAsCopy(target, source);
		}
	}
}
