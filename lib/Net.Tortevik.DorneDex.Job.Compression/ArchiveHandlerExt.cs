using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Net.Tortevik.DorneDex.Job.Compression
{
	/// <summary>
	/// Tells the volume an archive is opened by (its main file) among files of a backup: NAME.zip
	/// for a zip (split or not), NAME.7z or the first volume NAME.7z.001 for 7-Zip (see
	/// BaseArchiverHandler.GetFirstVolume).
	/// </summary>
	public static class ArchiveHandlerExt
	{
		private static readonly Regex MainArchiveName = new Regex(@"\.(?:zip|7z)(?:\.0*1)?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		public static bool IsMainArchiveFile(string fileName)
		{
			return !string.IsNullOrEmpty(fileName) && MainArchiveName.IsMatch(Path.GetFileName(fileName));
		}

		/// <summary>
		/// The full name of the archive's main file among the files, or null when none is an archive.
		/// </summary>
		public static string GetMainArchiveFile(this IEnumerable<FileInfo> files)
		{
			return files?.Where(f => f != null && IsMainArchiveFile(f.Name)).Select(f => f.FullName).FirstOrDefault();
		}
	}
}
