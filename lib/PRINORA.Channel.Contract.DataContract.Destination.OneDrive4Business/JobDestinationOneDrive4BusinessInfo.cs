using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business
{
	/// <summary>
	/// A OneDrive for Business destination: the account's token (ApiServiceType tells the API, see OneDrive4BusinessApiServiceTypeDto) and the organization's end point.
	/// </summary>
	[DataContract]
	public class JobDestinationOneDrive4BusinessInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public TokenInfo OneDrive4BusinessAccessInfo { get; set; }

		[DataMember]
		public OneDriveForBusinessSettingsInfo OneDriveForBusinessSettings { get; set; }
	}
}
