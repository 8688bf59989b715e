/*
 * Compression settings that also carry encryption settings through IEncryptionInfo and raise
 * change notifications. Besides the stored flag and level, GetIsCompressionEnabled takes a path
 * and an optional maximum file length, and GetCompressionLevel returns a level apart from the
 * property.
 */
using System.ComponentModel;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Xceed.Compression;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface ICompressionInfo : IEncryptionInfo, INotifyPropertyChanged
    {
        bool IsCompressionEnabled { get; set; }
        bool GetIsCompressionEnabled(string path, long? maxFileLength);
        CompressionLevel CompressionLevel { get; set; }
        CompressionLevel GetCompressionLevel();
        ArchiveMethod Method { get; set; }
        ArchiveEngine Engine { get; set; }
        CompressionPriority Priority { get; set; }
        string CommandLineOptions { get; set; }
        long? MaxFileSize { get; set; }
    }
}
