/*
 * One scheduled run, given as a run time and a backup type character.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface ISchedulePointInfo
    {
        DateTime RunAt { get; set; }
        char BackupType { get; set; }
    }
}
