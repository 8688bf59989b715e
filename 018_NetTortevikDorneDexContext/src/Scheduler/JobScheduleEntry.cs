namespace Net.Tortevik.DorneDex.Context.Scheduler
{
    /// <summary>
    /// Настройки для запуска задания в заданное время.
    /// </summary>
    public class JobScheduleEntry<T>
        where T : Job.Business.Interface.IScheduleInfo
    {
        /// <summary>
        /// Информация о задании
        /// </summary>
        public Log.Core.IJobShortInfo JobInfo { get; set; }

        /// <summary>
        /// Информация о расписании задания
        /// </summary>
        public T ScheduleInfo { get; set; }
    }
}
