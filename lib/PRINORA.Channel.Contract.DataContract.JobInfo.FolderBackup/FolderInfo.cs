using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup
{
	/// <summary>A folder a job backs up, and its name in the backup.</summary>
	[DataContract]
	public class FolderInfo
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Path { get; set; }
	}
}
