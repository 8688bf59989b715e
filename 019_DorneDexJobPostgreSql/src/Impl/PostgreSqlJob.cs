using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using DorneDex.Job.PostgreSql.Business;
using System;

namespace DorneDex.Job.PostgreSql.Impl
{
    /// <summary>
    /// Represents a PostgreSQL job.
    /// </summary>
    public class PostgreSqlJob : JobBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PostgreSqlJob"/> class.
        /// </summary>
        /// <param name="jobInfo">The job information object.</param>
        public PostgreSqlJob(IJobInfo jobInfo)
            : base(jobInfo)
        {
        }

        /// <summary>
        /// Creates a database handler.
        /// </summary>
        /// <returns>Newly created database handler.</returns>
        protected override IDatabaseHandler DoCreateDatabaseHandler()
        {
            // Each call builds a new handler bound to this job, so the handler reads this job's
            // backup options.
            return new PostgreSqlDatabaseHandler(this);
        }

        /// <summary>
        /// Creates a cleanup handler.
        /// </summary>
        /// <returns>Newly created cleanup handler.</returns>
        protected override ICleanupHandler DoCreateCleanupHandler()
        {
            // The cleanup handler takes no job reference; its extension patterns come from
            // PostgreSqlServerFeatures alone.
            return new PostgreSqlCleanupHandler();
        }

        /// <summary>
        /// Creates a destination handler.
        /// </summary>
        /// <returns>Newly created destination handler.</returns>
        protected override IDestinationHandler DoCreateDestinationHandler()
        {
            return new DestinationHandler();
        }

        /// <summary>
        /// Creates an <see cref="ExceptionInfo"/> value from the specified exception.
        /// </summary>
        /// <param name="exception">Exception from which to create <see cref="ExceptionInfo"/> value.</param>
        /// <returns>Created <see cref="ExceptionInfo"/> value.</returns>
        protected override ExceptionInfo CreateRunJobExceptionInfo(Exception exception)
        {
            // The info from a DorneDexException is passed through unchanged; any other exception is
            // reported with the fixed message resource below, and its own details are not used.
            ExceptionInfo exceptionInfo;
            DorneDexException dorneDexException = exception as DorneDexException;
            if (dorneDexException != null)
            {
                exceptionInfo = dorneDexException.Info;
            }
            else
            {
                // The arguments 2001 and 1 are passed as they stand to
                // MessageResource.CreateJobExceptionInfo.
                exceptionInfo = MessageResource.CreateJobExceptionInfo(2001, 1);
            }

            return exceptionInfo;
        }

        /// <summary>
        /// Creates a script executor.
        /// </summary>
        /// <returns>Script executor.</returns>
        protected override IScriptExecutor DoCreateScriptExecutor()
        {
            return new PostgreSqlScriptExecutor(this.JobInfo);
        }

        /// <summary>
        /// Loads the schedule settings for the specified ID.
        /// </summary>
        /// <returns>Loaded schedule settings.</returns>
        protected override IScheduleInfo DoLoadSchedule()
        {
            // The schedule is looked up by the job's Id, so the Id must be set before the schedule
            // is loaded.
            return ScheduleInfo.LoadSchedule(this.JobInfo.Id);
        }
    }
}
