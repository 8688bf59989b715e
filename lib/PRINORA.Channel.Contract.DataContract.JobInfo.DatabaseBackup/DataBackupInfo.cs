using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup
{
	/// <summary>
	/// The databases a job backs up: those chosen, or all but the system ones, less those left
	/// out (a comma-separated list).
	/// </summary>
	[DataContract]
	public class DataBackupInfo
	{
		[DataMember]
		public DbInfo[] DataBases { get; set; }

		[DataMember]
		public bool AllNonSystemDatabases { get; set; }

		[DataMember]
		public string ExcludeDatabases { get; set; }
	}
}
