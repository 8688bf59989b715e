using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>The stored settings of a restore job.</summary>
	[DataContract]
	public class RestoreJobSettingsInfo : BaseJobSettingsInfo
	{
		[DataMember]
		public RestoreJobInfo RestoreJobInfo { get; set; }
	}
}
