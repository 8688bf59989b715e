/*
 * Byte-based day enum whose numbers match System.DayOfWeek, Sunday 0 through Saturday 6.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Scheduler
{
    public enum DayOfWeek : byte
    {
        Sunday = 0, Monday = 1, Tuesday = 2, Wednesday = 3, Thursday = 4, Friday = 5, Saturday = 6
    }
}
