/*
 * Data contract carrying one serialized access token, set either through the one-argument
 * constructor or after default construction.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	[DataContract]
	public class AgentConnectionInfo
	{
		public AgentConnectionInfo()
		{
		}

		public AgentConnectionInfo(string accessToken)
			: this()
		{
			AccessToken = accessToken;
		}

		[DataMember]
		public string AccessToken { get; set; }
	}
}
