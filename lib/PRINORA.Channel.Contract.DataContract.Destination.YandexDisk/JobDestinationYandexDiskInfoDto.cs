using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.YandexDisk
{
	/// <summary>
	/// A Yandex Disk destination: the account's token.
	/// </summary>
	[DataContract]
	public class JobDestinationYandexDiskInfoDto : BaseJobDestintionInfo
	{
		[DataMember]
		public TokenInfo YandexDiskAccessInfo { get; set; }
	}
}
