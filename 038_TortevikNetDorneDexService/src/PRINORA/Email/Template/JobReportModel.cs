/*
 * Plain settable model carrying one backup job run's status, job name, type and start time, backup
 * type name and archive size, backed-up objects, next scheduled run, log records, computer name,
 * and flags and text for unsubscribe, success, trial and lost-email counts, and attachment. No
 * property is validated, and the list properties stay null until assigned.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Trace;
using PRINORA.Channel.Contract.DataContract.JobLog;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Template
{
	public class JobReportModel
	{
		public BackupStatus Status { get; set; }

		public string JobName { get; set; }

		public DateTime StartTime { get; set; }

		public JobType JobType { get; set; }

		public string BackupTypeName { get; set; }

		public long ArchiveSize { get; set; }

		public List<JobObjectBaseInfo> BackupObjectInfos { get; set; }

		public DateTime? NextScheduledBackup { get; set; }

		public string NextScheuleTypeName { get; set; }

		public List<JobLogRecord> JobLogRecords { get; set; }

		public string ComputerName { get; set; }

		public bool AllowUnsubscribed { get; set; }

		public bool IsSuccess { get; set; }

		public string UnsubscribeString { get; set; }

		public int CountTrialDate { get; set; }

		public int CountLostEmail { get; set; }

		public bool ExistAttachement { get; set; }
	}
}
