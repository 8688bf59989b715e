using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common
{
	/// <summary>The options every job has: whether its runs are published to the web log.</summary>
	[DataContract]
	[KnownType(typeof(CommonBackupOptionsInfo))]
	public class CommonJobOptionsInfo
	{
		[DataMember]
		public bool PublishWebLog { get; set; }
	}
}
