using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.BackBlaze
{
	/// <summary>A Backblaze B2 destination: the account and the bucket.</summary>
	[DataContract]
	public class JobDestinationBackBlazeInfoDto : BaseJobDestintionInfo
	{
		[DataMember]
		public BackBlazeAccessInfoDto BackBlazeAccessInfo { get; set; }

		[DataMember]
		public BackBlazeSettingsInfoDto BackBlazeSettingsInfo { get; set; }
	}
}
