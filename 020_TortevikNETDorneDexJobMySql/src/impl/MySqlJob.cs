/*
 * Builds a MySQL backup job on JobBase by supplying the parts the base class asks for through its
 * factory overrides: handlers, script executor, schedule and error mapping. The job keeps the job
 * info it is given. The script executor receives that info, and its Id selects the schedule to
 * load.
 */
using System;

using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Defs.Messages;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.impl;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	public class MySqlJob : JobBase
	{
		public MySqlJob(IJobInfo jobInfo)
			: base()
		{
			JobInfo = jobInfo;
		}

		protected override IDatabaseHandler DoCreateDatabaseHandler()
		{
			// The handler is given the job itself, while the script executor gets only the job
			// info.
			return new MySqlDatabaseHandler(this);
		}

		protected override ICleanupHandler DoCreateCleanupHandler()
		{
			return new MySqlCleanupHandler();
		}

		protected override IDestinationHandler DoCreateDestinationHandler()
		{
			// Destinations use the shared DestinationHandler rather than a MySQL-specific one.
			return new DestinationHandler();
		}

        /// <summary>
        /// Only DorneDexException carries its own error info. Any other exception is reported as the
        /// generic job error built from message 2001 with argument 1.
        /// </summary>
        protected override ExceptionInfo CreateRunJobExceptionInfo(Exception exception)
        {
            var exe = exception as DorneDexException;
            if (exe == null)
            {
                return MessageResource.CreateJobExceptionInfo(2001, 1);
            }

            return exe.Info;
        }

        protected override IScriptExecutor DoCreateScriptExecutor()
        {
            return new MySqlScriptExecutor(JobInfo);
        }

        protected override IScheduleInfo DoLoadSchedule()
        {
            // JobInfo is cast to IBaseJobInfo to read its Id, so a job info that does not
            // implement that interface throws InvalidCastException here.
            return ScheduleInfo.LoadSchedule(((IBaseJobInfo)this.JobInfo).Id);
        }
    }
}
