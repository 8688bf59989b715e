using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    /// <summary>
    /// What the archive engines share: gathering the files to pack (a file, or a folder filtered by
    /// include and exclude masks), deciding whether to pack at all, the volume names, and trying
    /// several passwords in turn.
    /// </summary>
    public abstract class BaseArchiverHandler : IArchiverHandler
    {
        /// <summary>
        /// Group 1 holds a zip volume's number (".z01" gives "01"), group 2 a numbered volume's
        /// (".zip.002" or ".7z.001" gives "002" or "001").
        /// </summary>
        private static readonly Regex VolumeNumber = new Regex(@"\.(?:z(\d{2,})|(?:zip|7z)\.(\d{3,}))$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        public string TempFolder { get; set; }

        public ILogger Logger { get; protected set; }

        /// <summary>The handler of the engine; every engine but E7Zip packs zips itself.</summary>
        public static IArchiverHandler CreateInstance(ArchiveEngine engine = ArchiveEngine.EInternal)
        {
            // Any value but E7Zip, the default included, gives the Xceed handler.
            return engine == ArchiveEngine.E7Zip ? (IArchiverHandler)new Zip7ArchiverHandler() : new XceedArchiverHandler();
        }

        /// <summary>The engine that wrote an archive, told by its name: ".7z" and its volumes are 7-Zip's.</summary>
        public static ArchiveEngine GetArchiveEngine(string fileName)
        {
            var name = Path.GetFileName(fileName ?? string.Empty);
            // "db.7z" and "db.7z.001" give E7Zip; "db.zip", "db.z01" and a null name give
            // EInternal.
            return Regex.IsMatch(name, @"\.7z(\.\d+)?$", RegexOptions.IgnoreCase) ? ArchiveEngine.E7Zip : ArchiveEngine.EInternal;
        }

        public FileInfo[] Compress(IJobRunInfo runInfo, string path, ICompressionInfo compressionInfo, string destinationPath,
            long? maxFileLength, ArchiveAbout about = null, IEnumerable<string> includeFiles = null, IEnumerable<string> excludeFiles = null)
        {
            return Compress(runInfo, new[] { path }, compressionInfo, destinationPath, maxFileLength, about, includeFiles, excludeFiles);
        }

        public FileInfo[] Compress(IJobRunInfo runInfo, string[] path, ICompressionInfo compressionInfo, string destinationPath,
            long? maxFileLength, ArchiveAbout about = null, IEnumerable<string> includeFiles = null, IEnumerable<string> excludeFiles = null)
        {
            if (runInfo == null)
                throw new ArgumentNullException(nameof(runInfo));
            Logger = runInfo.Logger;
            // A TempFolder set beforehand is kept; only an empty one is taken from the run.
            if (string.IsNullOrEmpty(TempFolder))
                TempFolder = runInfo.TempFolder;
            // The run's token source is disposed once packing ends, whether it succeeded or threw.
            using (var tokenSource = runInfo.CreateCancelationTokenSource())
                return CompressPaths(path, compressionInfo, destinationPath, maxFileLength, tokenSource.Token, about, includeFiles, excludeFiles);
        }

        public FileInfo[] Compress(string path, ICompressionInfo compressionInfo, string destinationPath, long? maxFileLength, CancellationToken token,
            ArchiveAbout about = null, IEnumerable<string> includeFiles = null, IEnumerable<string> excludeFiles = null)
        {
            return CompressPaths(new[] { path }, compressionInfo, destinationPath, maxFileLength, token, about, includeFiles, excludeFiles);
        }

        public void Uncompress(string archivePath, string destinationPath, string password, CompressionPriority priority, CancellationToken cancellationToken)
        {
            Uncompress(archivePath, destinationPath, new[] { password }, priority, cancellationToken);
        }

        /// <summary>Tries the passwords in turn; the error of the last one is thrown when none opens the archive.</summary>
        public void Uncompress(string archivePath, string destinationPath, string[] passwords, CompressionPriority priority, CancellationToken cancellationToken)
        {
            if (!File.Exists(archivePath))
                throw new ArchiverException(string.Format("The archive is not found: \"{0}\".", archivePath));
            // Created before the first password is tried, so every attempt extracts into the same
            // folder.
            Directory.CreateDirectory(destinationPath);
            WithPasswords(archivePath, passwords, password =>
            {
                DoUncompress(archivePath, destinationPath, password, priority, cancellationToken);
                // The value only fits WithPasswords' Func; failure is reported by throwing.
                return true;
            });
        }

        public string[] GetCompressedFiles(string archivePath, string password, bool recursive)
        {
            return GetCompressedFiles(archivePath, new[] { password }, recursive);
        }

        public string[] GetCompressedFiles(string archivePath, string[] passwords, bool recursive)
        {
            return WithPasswords(archivePath, passwords, password => DoGetCompressedFiles(archivePath, password, recursive));
        }

        public abstract string GetArchiveFileExtension(ICompressionInfo info);

        /// <summary>
        /// The volume an engine opens a split archive by: a zip split by this program ends with
        /// NAME.zip after NAME.z01..., so NAME.zip is opened; 7-Zip's volumes (NAME.7z.001...) are
        /// opened by the first one. A set without numbered volumes gives its first name.
        /// </summary>
        public string GetFirstVolume(IEnumerable<string> volumes)
        {
            var list = (volumes ?? Enumerable.Empty<string>()).Where(v => !string.IsNullOrEmpty(v)).ToList();
            // A .zip wins wherever it stands in the list.
            var zip = list.FirstOrDefault(v => string.Equals(Path.GetExtension(v), ".zip", StringComparison.OrdinalIgnoreCase));
            if (zip != null)
                return zip;
            // Sorted by the number, not the name: "db.7z.010" comes after "db.7z.002".
            var numbered = list.Select(v => new { Name = v, Match = VolumeNumber.Match(v) }).Where(v => v.Match.Success)
                .OrderBy(v => long.Parse(v.Match.Groups[1].Success ? v.Match.Groups[1].Value : v.Match.Groups[2].Value))
                .FirstOrDefault();
            // An empty or null list gives null.
            return numbered != null ? numbered.Name : list.FirstOrDefault();
        }

        /// <summary>The archive's name from one of its volumes: "db.z01" and "db.zip.002" give "db.zip", "db.7z.001" gives "db.7z".</summary>
        public string GetArchiveName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;
            var match = VolumeNumber.Match(fileName);
            if (!match.Success)
                return fileName;
            var stem = fileName.Substring(0, match.Index);
            // For "db.7z.001" the match is ".7z.001" and its last dot is at 3, leaving ".7z". A
            // name that isn't a volume comes back unchanged.
            return match.Groups[1].Success ? stem + ".zip" : stem + match.Value.Substring(0, match.Value.LastIndexOf('.'));
        }

        /// <summary>Packs the files (full path, name in the archive) into destinationPath; returns the volumes written, first first.</summary>
        protected abstract FileInfo[] DoCompress(IList<KeyValuePair<string, string>> files, ICompressionInfo compressionInfo, bool compress,
            string destinationPath, long? maxFileLength, CancellationToken token);

        protected abstract void DoUncompress(string archivePath, string destinationPath, string password, CompressionPriority priority, CancellationToken token);

        protected abstract string[] DoGetCompressedFiles(string archivePath, string password, bool recursive);

        private FileInfo[] CompressPaths(string[] paths, ICompressionInfo compressionInfo, string destinationPath, long? maxFileLength,
            CancellationToken token, ArchiveAbout about, IEnumerable<string> includeFiles, IEnumerable<string> excludeFiles)
        {
            if (paths == null || paths.Length == 0)
                throw new ArgumentException("Nothing to compress.", nameof(paths));
            if (compressionInfo == null)
                throw new ArgumentNullException(nameof(compressionInfo));
            token.ThrowIfCancellationRequested();

            // A single file that needs neither compression, encryption nor splitting stays as it is.
            var compress = paths.Any(p => compressionInfo.GetIsCompressionEnabled(p, null));
            if (paths.Length == 1 && File.Exists(paths[0]) && !compressionInfo.IsEncryptionEnabled
                && !compressionInfo.GetIsCompressionEnabled(paths[0], maxFileLength))
            {
                var file = new FileInfo(paths[0]);
                if (about != null)
                {
                    about.Size = file.Length;
                    // Nothing is packed, so both sizes are the file's own length.
                    about.CompressedSize = file.Length;
                }
                return new[] { file };
            }

            var files = CollectFiles(paths, includeFiles, excludeFiles);
            Log.Debug("{0}. Files: \"{1}\"; Destination: \"{2}\".", nameof(Compress), files.Count, destinationPath);
            var directory = Path.GetDirectoryName(Path.GetFullPath(destinationPath));
            // The destination's folder is made here; the engine only writes the file.
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            FileInfo[] result;
            try
            {
                result = DoCompress(files, compressionInfo, compress, destinationPath, maxFileLength, token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation and the engines' own errors pass through as they are; anything else
                // is wrapped with the paths.
                throw;
            }
            catch (ArchiverException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ArchiverException(string.Format("Can't compress \"{0}\" into \"{1}\": {2}", string.Join("\", \"", paths), destinationPath, ex.Message), ex);
            }

            if (about != null)
            {
                // Size counts every collected file, also any the engine left out; CompressedSize
                // adds up all the volumes.
                about.Size = files.Sum(f => new FileInfo(f.Key).Length);
                about.CompressedSize = result.Sum(f => f.Length);
            }
            return result;
        }

        /// <summary>
        /// A file is packed under its name; a folder's files under their paths below it, those that
        /// match an include mask (all when none is given) and no exclude mask. Masks use * and ? and
        /// are matched against the file's name and its path below the folder.
        /// </summary>
        internal static IList<KeyValuePair<string, string>> CollectFiles(IEnumerable<string> paths, IEnumerable<string> includeFiles, IEnumerable<string> excludeFiles)
        {
            var include = ToRegexes(includeFiles);
            var exclude = ToRegexes(excludeFiles);
            var result = new List<KeyValuePair<string, string>>();
            foreach (var path in paths)
            {
                if (ArchiverExt.GetFileSystemType(path) == ArchiverExt.FileSystemType.File)
                {
                    // A single file's entry is its bare name, whatever folder it sits in.
                    result.Add(new KeyValuePair<string, string>(Path.GetFullPath(path), Path.GetFileName(path)));
                    continue;
                }
                // Trailing separators are cut so that root.Length + 1 skips exactly one: root
                // "C:\data", file "C:\data\sub\a.txt" gives "sub/a.txt".
                var root = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Ordinal order keeps the entry order the same from run to run.
                foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var relative = file.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    var name = Path.GetFileName(file);
                    if (include.Count > 0 && !include.Any(r => r.IsMatch(name) || r.IsMatch(relative)))
                        continue;
                    // Exclusion comes after inclusion, so a file matching both is left out.
                    if (exclude.Any(r => r.IsMatch(name) || r.IsMatch(relative)))
                        continue;
                    result.Add(new KeyValuePair<string, string>(file, relative));
                }
            }
            return result;
        }

        private static List<Regex> ToRegexes(IEnumerable<string> masks)
        {
            // Blank masks are dropped and backslashes become '/': "*.txt" becomes "^.*\.txt$",
            // matched without regard to case.
            return (masks ?? Enumerable.Empty<string>())
                .Where(m => !string.IsNullOrWhiteSpace(m))
                .Select(m => new Regex("^" + Regex.Escape(m.Trim().Replace('\\', '/')).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                .ToList();
        }

        private T WithPasswords<T>(string archivePath, string[] passwords, Func<string, T> action)
        {
            // No passwords means one try with an empty one; a duplicate is tried once.
            var list = (passwords == null || passwords.Length == 0 ? new[] { string.Empty } : passwords).Distinct().ToArray();
            Exception last = null;
            foreach (var password in list)
            {
                try
                {
                    return action(password);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation stops at once; no further password is tried.
                    throw;
                }
                catch (Exception ex)
                {
                    last = ex;
                }
            }
            // An ArchiverException from the last try is thrown as it is; any other error is
            // wrapped with the archive's path.
            throw last as ArchiverException
                  ?? new ArchiverException(string.Format("Can't open the archive \"{0}\": {1}", archivePath, last?.Message), last);
        }
    }
}
