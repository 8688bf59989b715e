/*
 * Byte constants equal to ScheduleType.Direct (1) and ScheduleType.Cron (2).
 */
namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
    public static class ScheduleTypeExt
    {
        public const byte DirectScheduleType = 1;
        public const byte CronScheduleType = 2;
    }
}
