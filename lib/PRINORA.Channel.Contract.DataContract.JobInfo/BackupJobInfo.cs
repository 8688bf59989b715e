using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;

namespace PRINORA.Channel.Contract.DataContract.JobInfo
{
	/// <summary>A backup job as the desktop apps edit it: how it packs its backups, which databases and folders it backs up and with which options, its scripts and its common options.</summary>
	[DataContract]
	public class BackupJobInfo : BaseJobInfo
	{
		[DataMember]
		public CompressionInfo CompressionInfo { get; set; }

		[DataMember]
		public DataBackupInfo DataBackupInfo { get; set; }

		[DataMember]
		public FolderBackupInfo FolderBackupInfo { get; set; }

		[DataMember]
		public BaseBackupOptionsInfo BackupOptionsInfo { get; set; }

		[DataMember]
		public CommonBackupOptionsInfo CommonBackupOptionsInfo { get; set; }

		[DataMember]
		public ScriptsInfo ScriptsInfo { get; set; }

		/// <summary>The server credentials the job backs up with (their kind decides the job's kind).</summary>
		[DataMember]
		public JobCredentials.JobCredentialsInfo JobCredentialsInfo { get; set; }
	}
}
