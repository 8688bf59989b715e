using System.IO;

namespace Net.Tortevik.DorneDex.Tools.Files
{
	/// <summary>
	/// File system helpers.
	/// </summary>
	public static class FileUtil
	{
		/// <summary>
		/// Size of the file as it is on disk now: FileInfo caches its length from the moment it
		/// was first read, so the file is opened (shared with writers) and its stream asked.
		/// </summary>
		public static long ReadFileLength(FileInfo fileInfo)
		{
			using (var stream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				return stream.Length;
			}
		}
	}
}
