using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Box
{
	/// <summary>
	/// A Box destination: the account's token.
	/// </summary>
	[DataContract]
	public class JobDestinationBoxInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public TokenInfo BoxAccessInfo { get; set; }
	}
}
