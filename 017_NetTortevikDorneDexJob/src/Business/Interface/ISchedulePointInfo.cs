/*
 * One scheduled run: its time and its backup type as a single character.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface ISchedulePointInfo
    {
        DateTime RunAt { get; set; }
        char BackupType { get; set; }
    }
}
