using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.OneDrive
{
	/// <summary>
	/// A OneDrive destination: the account's token (ApiServiceType tells the API, see OneDriveApiServiceType).
	/// </summary>
	[DataContract]
	public class JobDestinationOneDriveInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public TokenInfo OneDriveAccessInfo { get; set; }
	}
}
