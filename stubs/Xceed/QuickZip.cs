// Stand-in for Xceed's zip library (not served by NuGet): zips, unzips and lists zip archives,
// plain, encrypted (classic zip or WinZip AES) and split into volumes, by handing on to DotNetZip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Ionic.Zlib;

namespace Xceed.Zip
{
	/// <summary>Whole-archive operations on zip files.</summary>
	public static class QuickZip
	{
		/// <summary>DotNetZip's smallest volume size.</summary>
		public const long MinimumSplitSize = 65536;

		/// <summary>
		/// Writes the files (full path, name in the archive) to a new zip archive. An empty or null
		/// password leaves the entries unencrypted. With a split size the archive is cut into volumes
		/// NAME.z01, NAME.z02, ... and NAME.zip last. Returns the files written, first volume first.
		/// </summary>
		public static string[] Zip(string zipFileName, IEnumerable<KeyValuePair<string, string>> files,
			Xceed.Compression.CompressionLevel level, string password, EncryptionMethod method, int encryptionStrength,
			long? splitSize, CancellationToken token)
		{
			if (File.Exists(zipFileName))
				File.Delete(zipFileName);
			int segments;
			using (var zip = new ZipFile(zipFileName, Encoding.UTF8))
			{
				zip.AlternateEncoding = Encoding.UTF8;
				zip.AlternateEncodingUsage = ZipOption.AsNecessary;
				zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
				zip.CompressionLevel = ToDeflateLevel(level);
				if (!string.IsNullOrEmpty(password))
				{
					zip.Password = password;
					zip.Encryption = ToAlgorithm(method, encryptionStrength);
				}
				if (splitSize.HasValue && splitSize.Value > 0)
					zip.MaxOutputSegmentSize = (int)Math.Min(int.MaxValue, Math.Max(MinimumSplitSize, splitSize.Value));
				foreach (var file in files)
				{
					var entryName = file.Value.Replace('\\', '/');
					var folder = Path.GetDirectoryName(entryName) ?? string.Empty;
					var entry = zip.AddFile(file.Key, folder);
					entry.FileName = entryName;
				}
				zip.SaveProgress += (sender, e) => { if (token.IsCancellationRequested) e.Cancel = true; };
				zip.Save();
				token.ThrowIfCancellationRequested();
				segments = zip.MaxOutputSegmentSize > 0 ? zip.NumberOfSegmentsForMostRecentSave : 1;
			}
			return VolumeNames(zipFileName, segments);
		}

		/// <summary>Extracts every entry under the folder, overwriting; returns the extracted files' full paths.</summary>
		public static string[] Unzip(string zipFileName, string destinationFolder, string password, CancellationToken token)
		{
			var result = new List<string>();
			using (var zip = ZipFile.Read(zipFileName))
			{
				foreach (var entry in zip.Entries)
				{
					token.ThrowIfCancellationRequested();
					if (string.IsNullOrEmpty(password))
						entry.Extract(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
					else
						entry.ExtractWithPassword(destinationFolder, ExtractExistingFileAction.OverwriteSilently, password);
					if (!entry.IsDirectory)
						result.Add(Path.GetFullPath(Path.Combine(destinationFolder, entry.FileName)));
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Names of the archive's files; with recursive false only those at the archive's root.
		/// A wrong password throws, as listing checks it against the first encrypted entry.
		/// </summary>
		public static string[] GetZipContents(string zipFileName, string password, bool recursive)
		{
			using (var zip = ZipFile.Read(zipFileName))
			{
				var encrypted = zip.Entries.FirstOrDefault(e => e.UsesEncryption && !e.IsDirectory);
				if (encrypted != null)
				{
					if (string.IsNullOrEmpty(password))
						throw new BadPasswordException("The archive is encrypted and no password was given.");
					using (var stream = encrypted.OpenReader(password))
						stream.ReadByte();
				}
				return zip.Entries
					.Where(e => !e.IsDirectory && (recursive || e.FileName.IndexOf('/') < 0))
					.Select(e => e.FileName)
					.ToArray();
			}
		}

		private static string[] VolumeNames(string zipFileName, int segments)
		{
			var names = new List<string>();
			for (var i = 1; i < segments; i++)
			{
				var volume = Path.ChangeExtension(zipFileName, ".z" + i.ToString("00"));
				if (File.Exists(volume))
					names.Add(volume);
			}
			names.Add(zipFileName);
			return names.ToArray();
		}

		private static Ionic.Zlib.CompressionLevel ToDeflateLevel(Xceed.Compression.CompressionLevel level)
		{
			switch (level)
			{
				case Xceed.Compression.CompressionLevel.None: return Ionic.Zlib.CompressionLevel.None;
				case Xceed.Compression.CompressionLevel.Lowest: return Ionic.Zlib.CompressionLevel.BestSpeed;
				case Xceed.Compression.CompressionLevel.Highest: return Ionic.Zlib.CompressionLevel.BestCompression;
				default: return Ionic.Zlib.CompressionLevel.Default;
			}
		}

		private static EncryptionAlgorithm ToAlgorithm(EncryptionMethod method, int strength)
		{
			switch (method)
			{
				case EncryptionMethod.Compatible: return EncryptionAlgorithm.PkzipWeak;
				case EncryptionMethod.AES128: return EncryptionAlgorithm.WinZipAes128;
				case EncryptionMethod.AES256: return EncryptionAlgorithm.WinZipAes256;
				default: return strength == 128 ? EncryptionAlgorithm.WinZipAes128 : EncryptionAlgorithm.WinZipAes256;
			}
		}
	}
}
