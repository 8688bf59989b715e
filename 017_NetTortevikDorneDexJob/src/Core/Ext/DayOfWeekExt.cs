/*
 * Converts between System.DayOfWeek and the scheduler DayOfWeek by casting the underlying integer,
 * so both enums rely on sharing numeric values.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
	public static class DayOfWeekExt
	{
		public static System.DayOfWeek ToSystem( this Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek value )
		{
			return (System.DayOfWeek)value;
		}

		public static Business.Common.Scheduler.DayOfWeek ToDorneDex( this System.DayOfWeek value )
		{
			return (Business.Common.Scheduler.DayOfWeek)value;
		}
	}
}
