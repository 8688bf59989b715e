using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Compression;
using Xceed.Compression;
using Xceed.Zip;
using Xunit;

namespace Tests.Job
{
	/// <summary>A backup file packed the way a job packs it (CompressionInfo + archiver handler) and read back.</summary>
	public class ArchiverTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "dornedex-job-" + Guid.NewGuid().ToString("N"));

		public ArchiverTests() => Directory.CreateDirectory(_dir);

		public void Dispose() => Directory.Delete(_dir, true);

		private string Backup(string name, int length, bool random)
		{
			var path = Path.Combine(_dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var bytes = new byte[length];
			// Seed 7 repeats the same bytes every run; random bytes barely compress, so the volume
			// test gets real volumes.
			if (random)
				new Random(7).NextBytes(bytes);
			else
				Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("INSERT INTO t VALUES (1, 'backup');\n", length / 36 + 1))).Take(length).ToArray().CopyTo(bytes, 0);
			File.WriteAllBytes(path, bytes);
			return path;
		}

		[Theory]
		[InlineData(false, EncryptionMethod.WinZipAes, 256)]
		[InlineData(true, EncryptionMethod.WinZipAes, 256)]
		[InlineData(true, EncryptionMethod.WinZipAes, 128)]
		[InlineData(true, EncryptionMethod.Compatible, 0)]
		public void BackupFile_IsCompressedEncryptedAndReadBack(bool encrypt, EncryptionMethod method, int strength)
		{
			var backup = Backup("db_full.bak", 200000, false);
			var info = new CompressionInfo { IsEncryptionEnabled = encrypt, Password = encrypt ? "s3cret" : "", EncryptionMethod = method, EncryptionStrength = strength };
			var handler = BaseArchiverHandler.CreateInstance(info.Engine);
			var about = new ArchiveAbout();

			var files = handler.Compress(backup, info, Path.Combine(_dir, "out", "db_full" + handler.GetArchiveFileExtension(info)), null, CancellationToken.None, about);

			var archive = Assert.Single(files).FullName;
			Assert.EndsWith(".zip", archive);
			Assert.Equal(200000, about.Size);
			// Repeated text packs to under a tenth of its size; about.ToString() shows both sizes
			// if it does not.
			Assert.True(about.CompressedSize < about.Size / 10, about.ToString());
			Assert.Equal(new[] { "db_full.bak" }, handler.GetCompressedFiles(archive, info.Password, true));
			handler.Uncompress(archive, Path.Combine(_dir, "back"), info.Password, CompressionPriority.Normal, CancellationToken.None);
			Assert.Equal(File.ReadAllBytes(backup), File.ReadAllBytes(Path.Combine(_dir, "back", "db_full.bak")));
			if (encrypt)
			{
				// An empty password on an encrypted archive fails with ArchiverException, both
				// when unpacking and when listing.
				Assert.Throws<ArchiverException>(() => handler.Uncompress(archive, Path.Combine(_dir, "no"), "", CompressionPriority.Normal, CancellationToken.None));
				Assert.Throws<ArchiverException>(() => handler.GetCompressedFiles(archive, "wrong", true));
				// A restore tries the passwords it knows in turn.
				handler.Uncompress(archive, Path.Combine(_dir, "list"), new[] { "wrong", "", "s3cret" }, CompressionPriority.Idle, CancellationToken.None);
				Assert.Equal(File.ReadAllBytes(backup), File.ReadAllBytes(Path.Combine(_dir, "list", "db_full.bak")));
			}
		}

		[Fact]
		public void LongBackup_IsSplitIntoVolumes_AndRestoredFromAnyOfThem()
		{
			var backup = Backup("db_log.trn", 300000, true);
			var info = new CompressionInfo { CompressionLevel = CompressionLevel.Lowest, IsEncryptionEnabled = true, Password = "p" };
			var handler = BaseArchiverHandler.CreateInstance(ArchiveEngine.EInternal);

			// 300000 barely compressible bytes in 100000-byte volumes give three .z0n parts plus
			// the closing .zip.
			var volumes = handler.Compress(backup, info, Path.Combine(_dir, "out", "db_log.zip"), 100000, CancellationToken.None).Select(f => f.Name).ToArray();

			Assert.Equal(new[] { "db_log.z01", "db_log.z02", "db_log.z03", "db_log.zip" }, volumes);
			// Whatever the order of the names, the .zip counts as the first volume.
			Assert.Equal("db_log.zip", handler.GetFirstVolume(Enumerable.Reverse(volumes)));
			Assert.Equal("db_log.zip", handler.GetArchiveName("db_log.z02"));
			// Unpacking from a middle part still restores the whole file.
			handler.Uncompress(Path.Combine(_dir, "out", "db_log.z01"), Path.Combine(_dir, "back"), "p", CompressionPriority.Normal, CancellationToken.None);
			Assert.Equal(File.ReadAllBytes(backup), File.ReadAllBytes(Path.Combine(_dir, "back", "db_log.trn")));
		}

		[Fact]
		public void Folder_IsPackedWithItsIncludeAndExcludeMasks()
		{
			Backup("site/a.log", 10, false);
			Backup("site/b.txt", 10, false);
			Backup("site/sub/c.log", 10, false);
			Backup("site/sub/skip/d.log", 10, false);
			var handler = BaseArchiverHandler.CreateInstance();

			var archive = handler.Compress(Path.Combine(_dir, "site"), new CompressionInfo(), Path.Combine(_dir, "site.zip"), null, CancellationToken.None,
				includeFiles: new[] { "*.log" }, excludeFiles: new[] { "sub/skip/*" })[0].FullName;

			Assert.Equal(new[] { "a.log", "sub/c.log" }, handler.GetCompressedFiles(archive, "", true));
			// With the flag false only top-level entries are listed.
			Assert.Equal(new[] { "a.log" }, handler.GetCompressedFiles(archive, "", false));
		}

		/// <summary>
		/// A folder is always packed; a file only when compression is on (unset counts as on) or
		/// when it is longer than the volume size; an unpacked file is handed on as it is.
		/// </summary>
		[Theory]
		[InlineData(true, CompressionLevel.None, false, null, true)]
		[InlineData(false, CompressionLevel.Normal, null, null, true)]
		[InlineData(false, CompressionLevel.Normal, false, null, false)]
		[InlineData(false, CompressionLevel.None, true, null, false)]
		[InlineData(false, CompressionLevel.Normal, false, 50L, true)]
		[InlineData(false, CompressionLevel.Normal, false, 5000L, false)]
		public void WhatIsPacked(bool folder, CompressionLevel level, bool? enabled, long? maxFileLength, bool packed)
		{
			var file = Backup("db.bak", 1000, false);
			var path = folder ? _dir : file;
			// For the rows with a volume size: 50 is shorter than the 1000-byte file, so it is
			// packed even with compression off; 5000 is not shorter, so it is not packed.
			Assert.Equal(packed, ArchiverExt.IsNeedToCompress(path, level, maxFileLength, enabled));

			// A folder, or an unset flag that IsCompressionEnabled cannot hold, is checked through
			// IsNeedToCompress alone.
			if (!folder && enabled.HasValue)
			{
				var info = new CompressionInfo { IsCompressionEnabled = enabled.Value, CompressionLevel = level };
				var result = BaseArchiverHandler.CreateInstance().Compress(file, info, Path.Combine(_dir, "db.zip"), maxFileLength, CancellationToken.None);
				// An unpacked file comes back as the same path.
				Assert.Equal(packed, Assert.Single(result).FullName != file);
			}
		}
	}
}
