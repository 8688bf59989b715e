/*
 * Plain mutable record of one download: its files, a numeric download id, and flags for downloaded
 * and on destination.
 */
using System.IO;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Ext
{
    internal class DownloadFilesInfo
    {
        public FileInfo[] Files { get; set; }

        public long DownloadId { get; set; }

        public bool IsDownloaded { get; set; }

        public bool IsOnDestination { get; set; }
    }
}
