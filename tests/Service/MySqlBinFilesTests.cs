/*
 * Tests the path that brings MySQL client tools onto the machine. A downloader copies an archive
 * given by URI to a file, an extractor unpacks it into a folder, both report progress, and a
 * detector then picks the folder that holds the tools. Each test gets its own random temp folder,
 * created by a field initializer and deleted on Dispose, and builds its zip archives there with
 * Zip. Other cases cover entries that climb out of the target, a token cancelled before the
 * download, and the handler's private Run, which is reached by reflection with the DBMS folder
 * variable pointed at the test folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql;
using Xunit;

namespace Tests.Service
{
	public class MySqlBinFilesTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with an empty folder
		/// under a random name that no other run shares.
		/// </summary>
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		/// <summary>
		/// The delete is recursive, so it takes the archives and every unpacked tree with it.
		/// </summary>
		public void Dispose() => Directory.Delete(_dir, true);

		private string Zip(params string[] entries)
		{
			// Every call writes the same file name, and ZipArchiveMode.Create opens it with
			// FileMode.CreateNew, so a test can call Zip only once.
			var path = Path.Combine(_dir, "mysql-8.0-winx64.zip");
			// Each entry holds the single character "x". An entry name with '/' places the file in
			// folders inside the archive.
			using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
				foreach (var entry in entries)
					using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
						writer.Write("x");
			return path;
		}

		[Fact]
		public void DownloadedArchive_IsUnpackedAndItsBinFolderFound()
		{
			// The archive has one top folder holding bin and share, so the tools end up one level
			// below the unpack folder.
			var archive = Zip("mysql-8.0-winx64/bin/mysql.exe", "mysql-8.0-winx64/bin/mysqldump.exe", "mysql-8.0-winx64/share/readme.txt");
			var unpack = Path.Combine(_dir, "DBMS");
			Directory.CreateDirectory(unpack);
			var downloaded = Path.Combine(unpack, "archive.zip");

			var progress = new List<double>();
			var downloader = new MySqlBinFilesArchiveDownloader();
			downloader.ProgressChanged += progress.Add;
			// AbsoluteUri turns the local path into a file URI, so the downloader reads the
			// archive from disk.
			downloader.Download(new Uri(archive).AbsoluteUri, downloaded, CancellationToken.None);
			var extractor = new MySqlBinFilesArchiveExtractor();
			extractor.ProgressChanged += progress.Add;
			extractor.Extract(downloaded, unpack, CancellationToken.None);

			// Both objects add to the same list, so its last value comes from the extractor, which
			// must finish at 100.
			Assert.Equal(100, progress[progress.Count - 1]);
			Assert.Equal(Path.Combine(unpack, "mysql-8.0-winx64", "bin"), MySqlBinPathDetector.FindBinPath(unpack));
		}

		/// <summary>
		/// Cases: a bin folder holding mysql.exe wins over a tools folder holding mariadb; a lone
		/// "mysql" at the root gives the root itself; a tool five folders down is not found; and a
		/// bin folder holding only mysqldump.exe is not taken.
		/// </summary>
		[Theory]
		[InlineData(new[] { "a/tools/mariadb", "b/bin/mysql.exe" }, "b/bin")]
		[InlineData(new[] { "mysql" }, "")]
		[InlineData(new[] { "a/b/c/d/e/mysql.exe" }, null)]
		[InlineData(new[] { "bin/mysqldump.exe" }, null)]
		public void FindBinPath_TakesTheShallowestToolFolder_BinFirst(string[] files, string expected)
		{
			foreach (var file in files)
			{
				var path = Path.Combine(_dir, file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, "x");
			}

			var found = MySqlBinPathDetector.FindBinPath(_dir);
			// Path.Combine with "" returns _dir unchanged. Trailing separators are trimmed on both
			// sides so that a result ending in a separator still matches.
			Assert.Equal(expected == null ? null : Path.Combine(_dir, expected).TrimEnd(Path.DirectorySeparatorChar), found?.TrimEnd(Path.DirectorySeparatorChar));
		}

		[Fact]
		public void Extract_RefusesAnEntryOutsideTheFolder()
		{
			// The entry's name climbs one level above any folder it is unpacked into.
			var archive = Zip("../outside.txt");
			var target = Path.Combine(_dir, "target");

			// The extractor must refuse the archive with InvalidDataException, and the check below
			// shows that nothing was written next to the target either.
			Assert.Throws<InvalidDataException>(() => new MySqlBinFilesArchiveExtractor().Extract(archive, target, CancellationToken.None));
			Assert.False(File.Exists(Path.Combine(_dir, "outside.txt")));
		}

		// A download that fails after unpacking (no tools in the archive) takes away what it unpacked,
		// and leaves a folder of the archive's name that was there before.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void FailedDownload_RemovesWhatItUnpackedOnly(bool earlierFolder)
		{
			// The archive's only entry is a text file, so no tool folder can be found after
			// unpacking. The earlier folder takes the archive file's name without its extension.
			var archive = Zip("mysql-8.0.36-winx64/share/readme.txt");
			var unpack = Path.Combine(_dir, "DBMS");
			var earlier = Path.Combine(unpack, "mysql-8.0-winx64", "my.ini");
			if (earlierFolder)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(earlier));
				File.WriteAllText(earlier, "x");
			}
			// The variable is process-wide, so its old value is saved here and put back in
			// finally, even if Run throws.
			var saved = Environment.GetEnvironmentVariable(MySqlBinPathDetector.DbmsFolderVariable);
			Environment.SetEnvironmentVariable(MySqlBinPathDetector.DbmsFolderVariable, unpack);
			try
			{
				// Run is private and static. The test expects the call to return without an
				// exception even though the download fails after unpacking.
				typeof(MySqlBinPathResolverHandler).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static)
					.Invoke(null, new object[] { null, new Uri(archive).AbsoluteUri, new CancellationTokenSource() });
			}
			finally
			{
				Environment.SetEnvironmentVariable(MySqlBinPathDetector.DbmsFolderVariable, saved);
			}

			// The unpack folder must end up holding only the earlier folder, or nothing at all
			// when there was none.
			Assert.Equal(earlierFolder ? new[] { Path.GetDirectoryName(earlier) } : new string[0], Directory.GetFileSystemEntries(unpack));
			Assert.Equal(earlierFolder, File.Exists(earlier));
		}

		[Fact]
		public void Download_StopsWhenCancelled()
		{
			var archive = Zip("bin/mysql.exe");
			using (var cts = new CancellationTokenSource())
			{
				// The token is cancelled before the call, so Download must stop at once. ThrowsAny
				// also accepts exception types derived from OperationCanceledException.
				cts.Cancel();
				Assert.ThrowsAny<OperationCanceledException>(() => new MySqlBinFilesArchiveDownloader().Download(new Uri(archive).AbsoluteUri, Path.Combine(_dir, "x.zip"), cts.Token));
			}
		}
	}
}
