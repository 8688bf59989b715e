using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Records;
using Xceed.Compression;
using Xceed.Zip;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    /// <summary>
    /// The internal engine: zip archives written in this process, encrypted with the job's password
    /// and method when encryption is on, split into volumes (NAME.z01, ..., NAME.zip) of at most
    /// the given length.
    /// </summary>
    public class XceedArchiverHandler : BaseArchiverHandler
    {
        public const string ZipExtension = ".zip";

        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        public override string GetArchiveFileExtension(ICompressionInfo info)
        {
            return ZipExtension;
        }

        protected override FileInfo[] DoCompress(IList<KeyValuePair<string, string>> files, ICompressionInfo compressionInfo, bool compress,
            string destinationPath, long? maxFileLength, CancellationToken token)
        {
            var readable = new List<KeyValuePair<string, string>>();
            foreach (var file in files)
            {
                try
                {
                    // Opened only to test the file and closed at once; the share flags let a file
                    // another process is writing or deleting still count as readable.
                    using (File.Open(file.Key, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        readable.Add(file);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // A file that can't be read (locked, no rights) is left out; the job log says so.
                    Log.Warn(ex, "{0}. Skipped: \"{1}\".", nameof(DoCompress), file.Key);
                    // Logger stays null on the token overload, which takes no run, so the skip
                    // then goes only to the trace log.
                    Logger?.LogWarning(ArchiverRecords.ActionTypeXceedArchiverWarning1, ArchiverRecords.ParameterKeyErrorMessage, ex.Message);
                }
            }

            var level = compress ? compressionInfo.GetCompressionLevel() : CompressionLevel.None;
            // No password is passed while encryption is off, even when one is stored.
            var password = compressionInfo.IsEncryptionEnabled ? compressionInfo.Password : null;
            if (compressionInfo.IsEncryptionEnabled && string.IsNullOrEmpty(password))
                throw new ArchiverException("Encryption is on but the password is empty.");

            string[] volumes;
            // The caller's thread priority is raised or lowered only for the zip call and restored
            // even when it throws.
            var thread = Thread.CurrentThread;
            var priority = thread.Priority;
            try
            {
                thread.Priority = ToThreadPriority(compressionInfo.Priority);
                volumes = QuickZip.Zip(destinationPath, readable, level, password, compressionInfo.EncryptionMethod,
                    compressionInfo.EncryptionStrength, maxFileLength, token);
            }
            finally
            {
                thread.Priority = priority;
            }
            return volumes.Select(v => new FileInfo(v)).ToArray();
        }

        protected override void DoUncompress(string archivePath, string destinationPath, string password, CompressionPriority priority, CancellationToken token)
        {
            var thread = Thread.CurrentThread;
            var before = thread.Priority;
            try
            {
                thread.Priority = ToThreadPriority(priority);
                // A volume such as "db.z01" is opened through "db.zip".
                QuickZip.Unzip(GetArchiveName(archivePath), destinationPath, password, token);
            }
            finally
            {
                thread.Priority = before;
            }
        }

        protected override string[] DoGetCompressedFiles(string archivePath, string password, bool recursive)
        {
            return QuickZip.GetZipContents(GetArchiveName(archivePath), password, recursive);
        }

        /// <summary>
        /// A thread has no idle level, so Idle maps to Lowest; any other value maps to Normal.
        /// </summary>
        internal static ThreadPriority ToThreadPriority(CompressionPriority priority)
        {
            switch (priority)
            {
                case CompressionPriority.Idle: return ThreadPriority.Lowest;
                case CompressionPriority.BelowNormal: return ThreadPriority.BelowNormal;
                case CompressionPriority.AboveNormal: return ThreadPriority.AboveNormal;
                case CompressionPriority.High: return ThreadPriority.Highest;
                default: return ThreadPriority.Normal;
            }
        }
    }
}
