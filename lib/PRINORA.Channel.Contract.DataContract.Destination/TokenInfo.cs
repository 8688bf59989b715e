using System;
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination
{
	/// <summary>
	/// The authorization of a cloud destination as the desktop apps see it: the tokens, when the
	/// access token expires, the account's display name, which API the token is for (the
	/// destination's own service type as a number) and the version of the token's format.
	/// </summary>
	[DataContract]
	public class TokenInfo
	{
		[DataMember]
		public string AccessToken { get; set; }

		[DataMember]
		public string RefreshToken { get; set; }

		[DataMember]
		public DateTime? ExpiresAt { get; set; }

		[DataMember]
		public string DislayName { get; set; }

		[DataMember]
		public byte ApiServiceType { get; set; }

		[DataMember]
		public int Version { get; set; }
	}
}
