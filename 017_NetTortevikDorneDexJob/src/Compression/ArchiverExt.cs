/*
 * Decides whether a path should be compressed: directories always qualify, and files qualify
 * unless compression is off or disabled, in which case only files over the optional size limit do.
 */
using System.IO;
using Xceed.Compression;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    public static class ArchiverExt
    {
        /// <summary>
        /// A null enabled counts as enabled; for example, level None with a limit of 1000 and a
        /// 1500-byte file returns true.
        /// </summary>
        public static bool IsNeedToCompress(string path, CompressionLevel compressionLevel,
            long? maxFileLength, bool? enabled)
        {
            if (GetFileSystemType(path) == FileSystemType.Directory)
                return true;


            // compression is switched off or disabled
            if (compressionLevel == CompressionLevel.None ||
                (enabled.HasValue && !enabled.Value))
            {
                // check for file size
                return maxFileLength.HasValue
                    ? new FileInfo(path).Length > maxFileLength.Value
                    : false;
            }

            return true;
        }

        internal enum FileSystemType { File, Directory };
        internal static FileSystemType GetFileSystemType( string path )
        {
            var attributes = File.GetAttributes( path );
            // Attributes combine flags, so the directory bit is masked out.
            return (attributes & FileAttributes.Directory) == FileAttributes.Directory
                ? FileSystemType.Directory : FileSystemType.File;
        }
    }
}
