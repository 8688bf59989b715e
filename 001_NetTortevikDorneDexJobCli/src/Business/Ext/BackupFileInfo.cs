/*
 * Holds the state of one backup as settable properties: its backup object, downloaded and backup
 * file lists, restore details, and download and uncompress flags.
 */
using System.IO;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Ext
{
    internal class BackupFileInfo
    {
        public BackupObjectInfo BackupObject { get; set; }

        public FileInfo[] DownloadedFiles { get; set; }

        public FileInfo[] BackupFiles { get; set; }

        public RestoreBackupInfo RestoreBackup { get; set; }

        public bool IsDownloaded { get; set; }

        public bool IsUncompressed { get; set; }
    }
}
