using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive
{
	/// <summary>
	/// A Google Drive destination: the account's token.
	/// </summary>
	[DataContract]
	public class JobDestinationGoogleDriveInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public TokenInfo GoogleDriveAccessInfo { get; set; }
	}
}
