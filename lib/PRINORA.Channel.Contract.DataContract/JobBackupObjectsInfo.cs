using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.JobLog;
using Tortevik.SqlServerMeta;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The objects of one run, for the restore and download windows: the run, the job's connection
	/// (kind, name, id), the result of each object, and the objects.
	/// </summary>
	[DataContract]
	public class JobBackupObjectsInfo
	{
		[DataMember]
		public long BackupId { get; set; }

		[DataMember]
		public ServerType ServerType { get; set; }

		[DataMember]
		public string CredentialName { get; set; }

		[DataMember]
		public int CredentialsId { get; set; }

		[DataMember]
		public JobBackupResultInfo[] JobBackupResults { get; set; }

		[DataMember]
		public JobObjectBaseInfo[] JobObjects { get; set; }
	}
}
