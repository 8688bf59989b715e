using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>A restore job as the desktop apps edit it: what it restores (from a destination, or one file), its options, how to decrypt, and its scripts.</summary>
	[DataContract]
	public class RestoreJobInfo : PRINORA.Channel.Contract.DataContract.JobInfo.BaseJobInfo
	{
		[DataMember]
		public RestoreOperationType RestoreOpperationType { get; set; }

		[DataMember]
		public RestoreItemInfo[] RestoreItemInfos { get; set; }

		[DataMember]
		public RestoreJobSingleInfo RestoreJobSingleInfo { get; set; }

		[DataMember]
		public RestoreOptionsInfo RestoreOptions { get; set; }

		[DataMember]
		public DecryptionInfo DecryptionInfo { get; set; }

		[DataMember]
		public ScriptsInfo ScriptsInfo { get; set; }
	}
}
