using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// The agent's profile as the service keeps it in its settings database: the working folder,
	/// the monitoring switches, the features of its plan and the kinds of Windows event log
	/// entries it posts to the web service.
	/// </summary>
	[DataContract]
	public class AgentProfile
	{
		[DataMember]
		public int? Version { get; set; }

		[DataMember]
		public string WorkingDir { get; set; }

		[DataMember]
		public WinEventLogEntryType[] LogEntryTypes { get; set; }

		[DataMember]
		public FeatureInfo[] Features { get; set; }

		[DataMember]
		public bool IsActive { get; set; }

		[DataMember]
		public bool IsActiveMonitoring { get; set; }

		[DataMember]
		public bool IsActiveMonitoringFolder { get; set; }

		[DataMember]
		public bool? IsActiveMonitoringConnection { get; set; }

		[DataMember]
		public bool CollectDataOnlyForDatabasesFromBackupJobs { get; set; }

		/// <summary>
		/// Whether the logs are kept on this machine only.
		/// </summary>
		[DataMember]
		public bool KeepLogLocal { get; set; }

		/// <summary>
		/// Whether the agent works without the web service.
		/// </summary>
		[DataMember]
		public bool IsLocal { get; set; }

		/// <summary>
		/// Null: not chosen yet (the service takes it as enabled).
		/// </summary>
		[DataMember]
		public bool? IsAutoUpdateEnabled { get; set; }

		/// <summary>
		/// Null: not chosen yet (the service takes it as enabled).
		/// </summary>
		[DataMember]
		public bool? IsSendErrorReportEnabled { get; set; }

		/// <summary>
		/// The kind of database server a profile bound to one job belongs to; null otherwise.
		/// </summary>
		[DataMember]
		public ServerType? ServerType { get; set; }

		/// <summary>
		/// Identity of the profile across installations (null when it has none).
		/// </summary>
		[DataMember]
		public DistributiveIdentity<Guid> Id { get; set; }

		public override string ToString()
		{
			return $"{nameof(Version)}: \"{Version}\"; {nameof(WorkingDir)}: \"{WorkingDir}\"; {nameof(IsLocal)}: \"{IsLocal}\"";
		}
	}
}
