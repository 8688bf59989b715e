/*
 * Describes one backup file; Exist and FileSize are nullable and may be left unset.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    public class BackupObjectFileInfo : IBackupObjectFileInfo
    {
        public string FileName { get; set; }

        public bool? Exist { get; set; }

        public string Id { get; set; }

        public long? FileSize { get; set; }
    }
}
