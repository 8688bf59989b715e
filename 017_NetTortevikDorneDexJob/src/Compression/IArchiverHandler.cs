/*
 * Archive operations for jobs. They compress one path or several paths into archive files with an
 * optional size limit, about-info and include or exclude lists, extract with one or several
 * candidate passwords at a chosen priority, and list or name archives and volumes. Two Compress
 * overloads take the run info and the third takes an explicit cancellation token. TempFolder and
 * Logger belong to the handler itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    public interface IArchiverHandler
    {
        FileInfo[] Compress(IJobRunInfo runInfo, string path, ICompressionInfo compressionInfo, string destinationPath,
            long? maxFileLength, ArchiveAbout about = null, IEnumerable<string> includeFiles = null, IEnumerable<string> excludeFiles = null);
        FileInfo[] Compress(IJobRunInfo runInfo, string[] path, ICompressionInfo compressionInfo, string destinationPath,
            long? maxFileLength, ArchiveAbout about = null, IEnumerable<string> includeFiles = null, IEnumerable<string> excludeFiles = null);
        FileInfo[] Compress(string path, ICompressionInfo compressionInfo, string destinationPath, long? maxFileLength, CancellationToken token, 
            ArchiveAbout about = null, IEnumerable<string> includeFiles = null, IEnumerable<string> excludeFiles = null);
        void Uncompress(string archivePath, string destinationPath, string password, CompressionPriority priority, CancellationToken cancellationToken);
        void Uncompress(string archivePath, string destinationPath, string[] passwords, CompressionPriority priority, CancellationToken cancellationToken);
        string GetArchiveFileExtension(ICompressionInfo info);
        /// <summary>
        /// Picks one name from a set of volume names.
        /// </summary>
        string GetFirstVolume(IEnumerable<string> volumes);
        string GetArchiveName(string fileName);
        string[] GetCompressedFiles(string archivePath, string password, bool recursive);
        string[] GetCompressedFiles(string archivePath, string[] passwords, bool recursive);
        string TempFolder { get; set; }
        ILogger Logger { get; }
    }
}
