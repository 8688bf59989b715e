/*
 * Schedule kinds start at 1, so zero matches no member; ScheduleTypeExt repeats these values as
 * constants.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Scheduler
{
    public enum ScheduleType : byte
    {
        Direct = 1, Cron = 2
    }
}
