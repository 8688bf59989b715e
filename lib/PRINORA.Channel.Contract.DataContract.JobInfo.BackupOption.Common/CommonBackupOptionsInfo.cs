using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common
{
	/// <summary>
	/// The options every backup job has: how its files are named, whether each backup goes to a
	/// folder of its own, what is kept on the local disk, and the address of its web log.
	/// </summary>
	[DataContract]
	public class CommonBackupOptionsInfo : CommonJobOptionsInfo
	{
		[DataMember]
		public OutputFileFormat BackupFileFormat { get; set; }

		[DataMember]
		public bool IsBackuptoSubFolder { get; set; }

		[DataMember]
		public LocalStorageMethod LocalStorageMethod { get; set; }

		[DataMember]
		public string WebLogUri { get; set; }
	}
}
