using System.IO;
using System.Linq;

namespace Net.Tortevik.DorneDex.Tools.OS
{
	public static class DirectoryInfoExt
	{
		/// <summary>Bytes of every file under the folder, its subfolders included.</summary>
		public static long GetDirectorySize(this DirectoryInfo directory)
		{
			return directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
		}
	}
}
