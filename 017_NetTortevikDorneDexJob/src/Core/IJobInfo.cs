using System;
using System.Collections.Generic;
using System.ComponentModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Job.Core.Triggers;

namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// Basic information about job
	/// </summary>
	public interface IJobInfo : INotifyPropertyChanged {
		/// <summary>
		/// Current job ID.
		/// </summary>
		JobId Id { get; set; }

		/// <summary>
		/// Kind of job defines backup source and destination
		/// </summary>
		JobType JobType { get; set; }

        /// <summary>
        /// Information about backup databases.
        /// </summary>
		IDatabaseBackupInfo DatabaseBackupInfo { get; set; }

        /// <summary>
        /// Information about the backup folders.
        /// </summary>
        IFolderBackupInfo FolderBackupInfo { get; set; }

		/// <summary>
		/// Job name
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Job version.
		/// </summary>
		int Version { get; set; }

        /// <summary>
        /// The service version that recorded the job.
        /// </summary>
        Version ServiceVersion { get; set; }

		/// <summary>
		/// Overrides the temp folder for this job.
		/// </summary>
		string TempFolder { get; set; }

		/// <summary>
		/// Chooses between backing up all objects and then sending, or sending each object right
		/// after its backup.
		/// </summary>
		LocalStorageMethod LocalStorageMethod { get; set; }
        /// <summary>
        /// Using this member is a compile error, so it only exists to stay compatible; use
        /// OutputFileNameFormat.
        /// </summary>
        [Obsolete("Use OutputFileNameFormat", true)]
		string OutputFormat { get; set;}

        OutputFileFormat OutputFileNameFormat { get; set;}

		ICompressionInfo CompressionInfo { get; set; }

		/// <summary>
		/// Each entry pairs a destination configuration with this job's settings for it.
		/// </summary>
		ICollection<JobDestinationData> Destinations { get; set; }

		/// <summary>
		/// When true, backups go into subfolders on the destinations.
		/// </summary>
		bool IsBackupToSubFolders { get; set; }

        /// <summary>
        /// Still compiles but warns; read credentials through GetJobCredentials.
        /// </summary>
        [Obsolete("Use GetJobCredentials method", false)]
        JobCredentials JobCredentials { get; set; }

		/// <summary>
		/// Gets access data used to access linked devices.
		/// </summary>
		JobCredentials GetJobCredentials();

		IScheduleInfo ScheduleInfo { get; set; }

		IEmailInfo EmailInfo { get; set; }

		/// <summary>
		/// Nullable, so "not set" can be told apart from false.
		/// </summary>
		bool? IsPublishWebLog { get; set; }

		IJobScripts JobScripts { get; set; }

		/// <summary>
		/// Next planned run with its backup-type character.
		/// </summary>
		ISchedulePointInfo GetNextExecution();

        /// <summary>
        /// Job triggers.
        /// </summary>
        ICollection<IJobTrigger> JobTriggers{ get; set; }

        /// <summary>
        /// Creates a job trigger factory to handling working with triggers.
        /// </summary>
        /// <returns></returns>
        IJobTriggersFactory CreateJobTriggersFactory();
    }
}
