using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using NLog;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql
{
	/// <summary>
	/// Unpacks a downloaded zip archive of the MySQL/MariaDB tools into a folder, reporting the
	/// percent of entries done.
	/// </summary>
	public class MySqlBinFilesArchiveExtractor
	{
		/// <summary>The percent of the archive's entries unpacked (0 to 100).</summary>
		public event Action<double> ProgressChanged;

		/// <summary>
		/// Unpacks archiveFilePath below destinationDirectory, replacing files of the same names. An
		/// entry whose path leads outside the folder stops the work with an InvalidDataException;
		/// a cancel stops it between entries.
		/// </summary>
		public void Extract(string archiveFilePath, string destinationDirectory, CancellationToken cancellationToken)
		{
			Log.Debug("{0}. Begin. Archive: \"{1}\"; Destination: \"{2}\".", nameof(Extract), archiveFilePath, destinationDirectory);

			var root = Path.GetFullPath(destinationDirectory);
			var rootWithSeparator = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(root);

			using (var archive = ZipFile.OpenRead(archiveFilePath))
			{
				int count = archive.Entries.Count;
				int done = 0;
				foreach (var entry in archive.Entries)
				{
					cancellationToken.ThrowIfCancellationRequested();

					var relative = entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
					var target = Path.GetFullPath(Path.Combine(root, relative));
					if (!target.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase) && !string.Equals(target.TrimEnd(Path.DirectorySeparatorChar), root.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
						throw new InvalidDataException("The archive entry \"" + entry.FullName + "\" lies outside the destination folder.");

					if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
					{
						Directory.CreateDirectory(target);
					}
					else
					{
						Directory.CreateDirectory(Path.GetDirectoryName(target));
						entry.ExtractToFile(target, true);
					}

					done++;
					ProgressChanged?.Invoke(count == 0 ? 100 : done * 100.0 / count);
				}
			}

			Log.Debug("{0}. Return.", nameof(Extract));
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
