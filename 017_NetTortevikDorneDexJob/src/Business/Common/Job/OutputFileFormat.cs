/*
 * Output file naming styles; the chained values run 0 to 4, so NameOnly is 4.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum OutputFileFormat : byte
    {
        DateAndTime = 0, Date = 1, DayOfMonth = Date + 1, DayOfWeek = DayOfMonth + 1, NameOnly = DayOfWeek + 1
    }
}
