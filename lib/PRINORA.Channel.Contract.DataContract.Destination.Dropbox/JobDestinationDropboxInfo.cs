using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Dropbox
{
	/// <summary>
	/// A Dropbox destination: the account's token.
	/// </summary>
	[DataContract]
	public class JobDestinationDropboxInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public TokenInfo Token { get; set; }
	}
}
