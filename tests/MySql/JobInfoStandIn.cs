using System;
using System.Collections.Generic;
using System.ComponentModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Job.Core.Triggers;

namespace Tests.MySql
{
	/// <summary>
	/// The job settings a database job's operations read (its database backup info), until 017's
	/// JobInfoBase, and with it MySqlJobInfo and PostgreSqlJobInfo, builds (pending/ holds the tests
	/// through those). Links the backup info back to the job as the job infos do.
	/// </summary>
	internal sealed class JobInfoStandIn : IJobInfo
	{
		private IDatabaseBackupInfo _databaseBackupInfo;

		public JobInfoStandIn(DatabaseBackupInfoBase databaseBackupInfo)
		{
			databaseBackupInfo.JobInfo = this;
			_databaseBackupInfo = databaseBackupInfo;
		}

		public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

		public IDatabaseBackupInfo DatabaseBackupInfo { get => _databaseBackupInfo; set => _databaseBackupInfo = value; }
		public JobId Id { get; set; }
		public Guid Oid { get; set; }
		public string Name { get; set; } = "test";
		public JobType JobType { get; set; }
		public Version ServiceVersion { get; set; }
		public int Version { get; set; }
		public string TempFolder { get; set; }
		public bool? IsPublishWebLog { get; set; }
		public IEmailInfo EmailInfo { get; set; }
		public IFolderBackupInfo FolderBackupInfo { get; set; }
		public LocalStorageMethod LocalStorageMethod { get; set; }
		public string OutputFormat { get; set; }
		public OutputFileFormat OutputFileNameFormat { get; set; }
		public ICompressionInfo CompressionInfo { get; set; }
		public ICollection<JobDestinationData> Destinations { get; set; } = new List<JobDestinationData>();
		public bool IsBackupToSubFolders { get; set; }
		public JobCredentials JobCredentials { get; set; }
		public IScheduleInfo ScheduleInfo { get; set; }
		public IJobScripts JobScripts { get; set; }
		public ICollection<IJobTrigger> JobTriggers { get; set; } = new List<IJobTrigger>();

		public JobCredentials GetJobCredentials() => JobCredentials;

		public ISchedulePointInfo GetNextExecution() => throw new NotSupportedException();

		public IJobTriggersFactory CreateJobTriggersFactory() => throw new NotSupportedException();
	}
}
