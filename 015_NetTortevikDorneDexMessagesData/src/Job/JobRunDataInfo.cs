/*
 * Run request that extends the short job record with a backup type and an optional list of
 * databases to restrict the run to.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	public class JobRunDataInfo : JobShortDataInfo
	{
		public static new JobRunDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<JobRunDataInfo>(data);
		}
		
		[DataMember]
		public JobBackupType BackupType { get; set; }

		[DataMember]
		public bool SpecifiedDatabasesOnly { get; set; }

		/// <summary>
		/// Is read together with SpecifiedDatabasesOnly; Convectors copies both unchanged to
		/// JobRunWebDataInfo.
		/// </summary>
		[DataMember]
		public string[] SpecifiedDatabases { get; set; }

		public override short MessageType { get; set; }
	}
}
