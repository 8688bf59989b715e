/*
 * Groups the data of one backup: the object it covers, when it was taken, its files, its plain and
 * archive sizes, its backup type, its object type and its marker.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core
{
    internal class BackupMedia
    {
        public string ObjectName { get; set; }
        public DateTime BackupAt { get; set; }
        public FileInfo[] Files { get; set; }
        public long Size { get; set; }
        public long ArchiveSize { get; set; }
        public IDbBackupType BackupType { get; set; }
        public byte ObjectType { get; set; }
        public string Marker { get; set; }
    }
}
