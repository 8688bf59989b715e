/*
 * Plain settable implementation of a schedule point: run time and backup type character.
 */
using System;
using System.Runtime.CompilerServices;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class SchedulePointInfo : ISchedulePointInfo
    {
        public DateTime RunAt { get; set; }

        public char BackupType { get; set; }
    }
}
