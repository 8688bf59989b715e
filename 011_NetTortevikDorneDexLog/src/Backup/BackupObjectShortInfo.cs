/*
 * Plain class with no contract attributes: object id, name, date and type char.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    public class BackupObjectShortInfo
    {
        public int Id { get; set; }

        public string ObjectName { get; set; }

        public DateTime BackupDate { get; set; }

        public char BackupType { get; set; }
    }
}
