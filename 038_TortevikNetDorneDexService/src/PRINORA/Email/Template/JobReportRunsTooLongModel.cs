/*
 * Plain settable model holding a job's name, type, start time and computer, a Timeout span, and an
 * unsubscribe flag and text, without validation.
 */
using System;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Template
{
	public class JobReportRunsTooLongModel
	{
		public string JobName { get; set; }

		public DateTime StartTime { get; set; }

		public string ComputerName { get; set; }

		public JobType JobType { get; set; }

		public TimeSpan Timeout { get; set; }

		public bool AllowUnsubscribe { get; set; }

		public string UnsubscribeString { get; set; }
	}
}
