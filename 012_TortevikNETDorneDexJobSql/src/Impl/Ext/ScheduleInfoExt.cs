/*
 * Turns a schedule's enabled backup kinds into two parallel arrays of object type codes and
 * one-letter backup type markers, appended in the order full, differential, transaction log.
 */
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Log.Backup;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Ext
{
    static class ScheduleInfoExt
    {
        /// <summary>
        /// Both outputs always have the same length, and the same index in each refers to one
        /// backup kind; with nothing enabled, both are empty.
        /// </summary>
        public static void GetScheduledObjects(this ScheduleInfo scheduleInfo, bool isCopyOnly,
            out byte[] objectTypes, out char[] backupTypes)
        {
            var backupTypesList = new List<char>();
            var objectTypesList = new List<byte>();
            if (scheduleInfo.FullBackupOptions.Enabled)
            {
                objectTypesList.Add((byte)ObjectType.DatabaseFullBackup);
                // When isCopyOnly is true, the marker is the upper-case letter.
                backupTypesList.Add(isCopyOnly ? 'F' : 'f');
            }
            if (scheduleInfo.DiffBackupOptions.Enabled)
            {
                objectTypesList.Add((byte)ObjectType.DatabaseDifferentialBackup);
                // Differential is always lower-case 'd', whatever isCopyOnly is.
                backupTypesList.Add('d');
            }
            if (scheduleInfo.LogTranBackupOptions.Enabled)
            {
                objectTypesList.Add((byte)ObjectType.DatabaseTransactionLogBackup);
                backupTypesList.Add(isCopyOnly ? 'L' : 'l');
            }
            objectTypes = objectTypesList.ToArray();
            backupTypes = backupTypesList.ToArray();
        }
    }
}
