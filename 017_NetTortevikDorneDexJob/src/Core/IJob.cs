using System;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// Backup job
	/// </summary>
	public interface IJob : IDisposable {
		/// <summary>
		/// Job info
		/// </summary>
		IJobInfo JobInfo { get; set; }

		/// <summary>
		/// Context shared by the job during its run.
		/// </summary>
		IJobContext JobContext { get; }

		IDatabaseHandler DatabaseHandler { get; }

        ICleanupHandler CleanupHandler { get; }

        IDestinationHandler DestinationHandler { get; }
        
        /// <summary>
		/// Run backup job
		/// </summary>
		/// <param name="runInfo"></param>
		/// <param name="jobPlanViolationsInfo">job plan violations info</param>
		/// <returns>relevant report object</returns>
		IJobRunReport Run( IJobRunInfo runInfo, JobPlanViolationsInfo jobPlanViolationsInfo = null );

        /// <summary>
        /// Occurs after beginning the job.
        /// </summary>
        event EventHandler<EventArgs> AfterBegin;

        /// <summary>
        /// Occurs before ending the job.
        /// </summary>
        event EventHandler<EventArgs> BeforeEnd;

        ISchedulePointInfo GetNextExecution();

        /// <summary>
        /// Loads the job's schedule.
        /// </summary>
        IScheduleInfo LoadSchedule();

        /// <summary>
        /// Creates a new archiver for the job's compression settings.
        /// </summary>
        IArchiverHandler CreateArchiverHandler();
    

        #region Поддержка записи в веб-лог того, что задание крашнулось по неивестной причине

        /// <summary>
        ///  Записывает факт неуспешного завершения задания.
        /// </summary>
        /// <param name="runInfo">Информация о задании, в рамках выполнения которого произошла ошибка.</param>
        /// <param name="error">Ошибка, произошедщая во время выполнения задания.</param>
        void TraceFailedJob(IJobRunInfo runInfo, Exception error);

        #endregion
    }
}
