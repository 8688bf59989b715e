/*
 * Pairs one backup file with its SQL backup type and time, plus an untyped Tag for caller data.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
    public class BackupPoint
    {
        public FileInfo BackupFile { get; set; }

        public DbSqlBackupType BackupType { get; set; }

        public DateTime BackupAt { get; set; }

        public object Tag { get; set; }
    }
}
