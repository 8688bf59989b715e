/*
 * Data contract for an agent's serialized profile: working directory, Windows event log entry
 * types, monitoring flags and feature list, stamped with an agent id and an integer version.
 */
using System;
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Defs.Model;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	[DataContract]
	public class AgentProfile
	{
		[DataMember]
		public int AgentId { get; set; }

		[DataMember]
		public int Version { get; set; }

		[DataMember]
		public string WorkingDir { get; set; }

		[DataMember]
		public WinEventLogEntryType[] EventLogEntryTypes { get; set; }

		[DataMember]
		public bool IsActiveMonitoring { get; set; }

		[DataMember]
		public bool IsActiveMonitoringConnection { get; set; }

		[DataMember]
		public FeatureInfo[] Features { get; set; }

		/// <summary>
		/// Nullable, so an unset value stays distinct from false.
		/// </summary>
		[DataMember]
		public bool? WriteLogsInSilentMode { get; set; }

		[DataMember]
		public bool? CollectDataOnlyForDatabasesFromBackupJobs { get; set; }
	}
}
