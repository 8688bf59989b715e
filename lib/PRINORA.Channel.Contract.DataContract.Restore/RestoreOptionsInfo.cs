using System.Runtime.Serialization;
using Tortevik.SqlServerMeta.Restore;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>The options of a restore job: how it restores, and its log shipping and schedule options.</summary>
	[DataContract]
	public class RestoreOptionsInfo : PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common.CommonJobOptionsInfo
	{
		[DataMember]
		public RestoreJobType RestoreJobType { get; set; }

		[DataMember]
		public RestoreJobLogShippingOptionsInfo RestoreJobLogShippingOptionsInfo { get; set; }

		[DataMember]
		public RestoreJobScheduleOptionsInfo RestoreJobScheduleOptionsInfo { get; set; }
	}
}
