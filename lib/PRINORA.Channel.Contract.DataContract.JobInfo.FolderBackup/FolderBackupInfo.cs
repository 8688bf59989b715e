using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup
{
	/// <summary>
	/// The folders a job backs up: whether it does, which folders, the file masks to take and to
	/// leave out, and with which kinds of backup.
	/// </summary>
	[DataContract]
	public class FolderBackupInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public FolderInfo[] FolderInfos { get; set; }

		[DataMember]
		public string[] IncludeMask { get; set; }

		[DataMember]
		public string[] ExcludeMask { get; set; }

		[DataMember]
		public BackupType[] BackupTypes { get; set; }
	}
}
