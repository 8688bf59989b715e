using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Records;
using Xceed.Compression;
using Xceed.Zip;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    /// <summary>
    /// The 7-Zip engine: runs the installed 7-Zip program (7z.exe on Windows, 7z or 7za elsewhere)
    /// to write 7z or zip archives, split into volumes NAME.001... when a length is given, and to
    /// read them back. The job's own command line options are passed on as they are.
    /// </summary>
    public class Zip7ArchiverHandler : BaseArchiverHandler
    {
        public const string Zip7Extension = ".7z";

        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        /// <summary>Whether the 7-Zip program is found.</summary>
        public static bool Is7ZipInstalled => ExecutablePath != null;

        /// <summary>The 7-Zip program: the DORNEDEX_7ZIP environment variable when set, else Program Files\7-Zip, else the PATH.</summary>
        public static string ExecutablePath
        {
            // Worked out again on every read, so a change to the variable or the install is picked
            // up at once.
            get
            {
                var candidates = new List<string>();
                // The variable names the program file itself, not its folder.
                var configured = Environment.GetEnvironmentVariable("DORNEDEX_7ZIP");
                if (!string.IsNullOrEmpty(configured))
                    candidates.Add(configured);
                // In a 32-bit process ProgramFiles points to the x86 folder, so ProgramW6432 also
                // covers the 64-bit install.
                foreach (var folder in new[] { Environment.GetEnvironmentVariable("ProgramFiles"), Environment.GetEnvironmentVariable("ProgramW6432") })
                    if (!string.IsNullOrEmpty(folder))
                        candidates.Add(Path.Combine(folder, "7-Zip", "7z.exe"));
                foreach (var folder in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
                    if (!string.IsNullOrWhiteSpace(folder))
                        foreach (var name in new[] { "7z.exe", "7z", "7za" })
                            candidates.Add(Path.Combine(folder.Trim(), name));
                // The first candidate that exists wins, in the order added.
                return candidates.FirstOrDefault(File.Exists);
            }
        }

        public override string GetArchiveFileExtension(ICompressionInfo info)
        {
            // A null info gives ".zip".
            return info != null && info.Method == ArchiveMethod.M7Zip ? Zip7Extension : XceedArchiverHandler.ZipExtension;
        }

        protected override FileInfo[] DoCompress(IList<KeyValuePair<string, string>> files, ICompressionInfo compressionInfo, bool compress,
            string destinationPath, long? maxFileLength, CancellationToken token)
        {
            var is7z = compressionInfo.Method == ArchiveMethod.M7Zip;
            var level = compress ? compressionInfo.GetCompressionLevel() : CompressionLevel.None;
            // "a" adds to an archive, -y answers every question yes, -bd drops the progress
            // indicator, and -ssw packs files open for writing.
            var args = new StringBuilder("a -y -bd -ssw ");
            args.Append(is7z ? "-t7z " : "-tzip ");
            args.Append("-mx=").Append(ToLevel(level)).Append(' ');
            if (compressionInfo.IsEncryptionEnabled)
            {
                if (string.IsNullOrEmpty(compressionInfo.Password))
                    throw new ArchiverException("Encryption is on but the password is empty.");
                args.Append(Quote("-p" + compressionInfo.Password)).Append(' ');
                // With 7z, -mhe=on also encrypts the entry names. With zip, Compatible gives
                // ZipCrypto and any other method AES256.
                args.Append(is7z ? "-mhe=on " : compressionInfo.EncryptionMethod == EncryptionMethod.Compatible ? "-mem=ZipCrypto " : "-mem=AES256 ");
            }
            // Length in bytes: 104857600 gives "-v104857600b" and volumes NAME.001, NAME.002 and
            // so on. Zero or less means no split.
            if (maxFileLength.HasValue && maxFileLength.Value > 0)
                args.Append("-v").Append(maxFileLength.Value).Append("b ");
            if (!string.IsNullOrWhiteSpace(compressionInfo.CommandLineOptions))
                args.Append(compressionInfo.CommandLineOptions.Trim()).Append(' ');
            args.Append(Quote(destinationPath));

            // 7-Zip names the entries after the paths it is given: it runs in the folder the entry
            // names are relative to.
            var workDirectory = CommonRoot(files);
            foreach (var file in files)
                args.Append(' ').Append(Quote(MakeRelative(workDirectory, file.Key)));

            Run(args.ToString(), workDirectory, compressionInfo.Priority, token);

            var directory = Path.GetDirectoryName(Path.GetFullPath(destinationPath));
            var name = Path.GetFileName(destinationPath);
            // An unsplit archive exists under its own name; otherwise the volumes are gathered.
            if (File.Exists(destinationPath))
                return new[] { new FileInfo(destinationPath) };
            return Directory.GetFiles(directory, name + ".*")
                .Where(f => System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(f).Substring(name.Length), @"^\.\d{3,}$"))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new FileInfo(f))
                .ToArray();
        }

        protected override void DoUncompress(string archivePath, string destinationPath, string password, CompressionPriority priority, CancellationToken token)
        {
            // -p is always passed, empty too, so 7-Zip never waits for a password.
            Run("x -y -bd " + Quote("-o" + destinationPath) + " " + Quote("-p" + (password ?? string.Empty)) + " " + Quote(archivePath),
                null, priority, token);
        }

        protected override string[] DoGetCompressedFiles(string archivePath, string password, bool recursive)
        {
            // -slt lists each entry as "Key = value" lines after a line of dashes.
            var output = Run("l -slt " + Quote("-p" + (password ?? string.Empty)) + " " + Quote(archivePath), null, CompressionPriority.Normal, CancellationToken.None);
            var result = new List<string>();
            var entries = false;
            string path = null;
            foreach (var line in output.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                // Lines before the dashes describe the archive itself, its own "Path =" included,
                // and are skipped.
                if (line.StartsWith("----------"))
                {
                    entries = true;
                    continue;
                }
                if (!entries)
                    continue;
                if (line.StartsWith("Path = "))
                    path = line.Substring(7);
                else if (line.StartsWith("Folder = ") && path != null)
                {
                    // "Folder = -" marks a file, so folders are never listed. Without recursive
                    // only entries with no separator, at the top, are kept.
                    if (line.EndsWith("-") && (recursive || path.IndexOfAny(new[] { '/', '\\' }) < 0))
                        result.Add(path.Replace('\\', '/'));
                    // Reset so that a Path without a Folder line isn't paired with the next
                    // entry's.
                    path = null;
                }
            }
            return result.ToArray();
        }

        private string Run(string arguments, string workDirectory, CompressionPriority priority, CancellationToken token)
        {
            var executable = ExecutablePath;
            if (executable == null)
                throw new ArchiverException("7-Zip is not installed.");
            // Input is redirected and closed right after start, so any prompt reads end of input
            // instead of waiting.
            var info = new ProcessStartInfo(executable, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = workDirectory ?? Environment.CurrentDirectory,
            };
            using (var process = new Process { StartInfo = info })
            {
                var output = new StringBuilder();
                var error = new StringBuilder();
                // The handlers run on other threads, hence the locks.
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (error) error.AppendLine(e.Data); };
                process.Start();
                process.StandardInput.Close();
                try
                {
                    // Set after start; this fails when the process has already exited or the
                    // rights are lacking, and then only a debug line is logged.
                    process.PriorityClass = ToPriorityClass(priority);
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "{0}. The priority is not set.", nameof(Run));
                }
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Polls every 200 ms for cancellation. Kill throws InvalidOperationException when
                // the process has already ended.
                while (!process.WaitForExit(200))
                {
                    if (token.IsCancellationRequested)
                    {
                        try { process.Kill(); } catch (InvalidOperationException) { }
                        token.ThrowIfCancellationRequested();
                    }
                }
                // The wait without a timeout also lets the redirected output finish reading before
                // it is used.
                process.WaitForExit();
                switch (process.ExitCode)
                {
                    case 0:
                        return output.ToString();
                    case 1:
                        // 7-Zip's warning: some files were not read; the archive holds the others.
                        Logger?.LogWarning(ArchiverRecords.ActionTypeZip7ArchiverWarning1, ArchiverRecords.ParameterKeyErrorMessage, error.ToString().Trim());
                        return output.ToString();
                    default:
                        // Error text comes first, then standard output, in the message.
                        throw new ArchiverException(string.Format("7-Zip failed with code {0}: {1}", process.ExitCode, (error.ToString() + output).Trim()));
                }
            }
        }

        private static int ToLevel(CompressionLevel level)
        {
            switch (level)
            {
                // 7-Zip's -mx runs from 0 (store only) to 9; any other level gives 5.
                case CompressionLevel.None: return 0;
                case CompressionLevel.Lowest: return 1;
                case CompressionLevel.Highest: return 9;
                default: return 5;
            }
        }

        private static ProcessPriorityClass ToPriorityClass(CompressionPriority priority)
        {
            switch (priority)
            {
                case CompressionPriority.Idle: return ProcessPriorityClass.Idle;
                case CompressionPriority.BelowNormal: return ProcessPriorityClass.BelowNormal;
                case CompressionPriority.AboveNormal: return ProcessPriorityClass.AboveNormal;
                case CompressionPriority.High: return ProcessPriorityClass.High;
                default: return ProcessPriorityClass.Normal;
            }
        }

        /// <summary>The folder that holds every file at its entry name (file path minus entry name).</summary>
        private static string CommonRoot(IList<KeyValuePair<string, string>> files)
        {
            // Each file's path minus its entry name: "C:\data\sub\a.txt" with "sub/a.txt" gives
            // "C:\data". The lengths match whatever the separator.
            var roots = files.Select(f => f.Key.Substring(0, f.Key.Length - f.Value.Length).TrimEnd('/', '\\')).Distinct().ToList();
            if (roots.Count != 1)
                throw new ArchiverException("7-Zip packs files of one folder only.");
            // An empty root, a file right under a drive, falls back to that drive's root.
            return roots[0].Length == 0 ? Path.GetPathRoot(files[0].Key) : roots[0];
        }

        private static string MakeRelative(string root, string path)
        {
            // Assumes the path starts with root, as every path from CommonRoot does.
            return path.Substring(root.Length).TrimStart('/', '\\');
        }

        private static string Quote(string value)
        {
            // An embedded quote is escaped with a backslash; the value is wrapped in quotes.
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }
    }
}
