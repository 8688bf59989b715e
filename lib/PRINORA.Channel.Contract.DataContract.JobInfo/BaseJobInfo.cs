using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;

namespace PRINORA.Channel.Contract.DataContract.JobInfo
{
	/// <summary>What every kind of job has as the desktop apps edit it: its mail.</summary>
	[DataContract]
	[KnownType(typeof(BackupJobInfo))]
	[KnownType(typeof(Restore.RestoreJobInfo))]
	[KnownType(typeof(Maintenance.MaintenanceJobInfo))]
	public abstract class BaseJobInfo
	{
		[DataMember]
		public EmailInfo EmailInfo { get; set; }
	}
}
