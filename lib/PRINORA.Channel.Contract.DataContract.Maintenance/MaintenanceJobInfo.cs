using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;

namespace PRINORA.Channel.Contract.DataContract.Maintenance
{
	/// <summary>A maintenance job as the desktop apps edit it: its scripts and its common options.</summary>
	[DataContract]
	public class MaintenanceJobInfo : PRINORA.Channel.Contract.DataContract.JobInfo.BaseJobInfo
	{
		[DataMember]
		public ScriptsInfo ScriptsInfo { get; set; }

		[DataMember]
		public CommonJobOptionsInfo MaintenanceOption { get; set; }
	}
}
