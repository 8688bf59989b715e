using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>The name of this computer's agent in the account.</summary>
	[DataContract]
	public class ClientInfo
	{
		[DataMember]
		public string ClientName { get; set; }
	}
}
