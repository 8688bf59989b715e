/*
 * Data contract that bundles an agent's identity and state with three nested contracts: its
 * profile, its private-label data and its connection info holding the access token.
 */
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Defs.Model;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	[DataContract]
	public class AgentInfo
	{
		[DataMember]
		public int AgentId { get; set; }

		[DataMember]
		public string AgentKey { get; set; }

		[DataMember]
		public string AgentName { get; set; }

		[DataMember]
		public string AccountName { get; set; }

		[DataMember]
		public bool IsActive { get; set; }

		[DataMember]
		public AgentProfile Profile { get; set; }

		[DataMember]
		public PrivateLabelInfo PrivateLabel { get; set; }

		[DataMember]
		public AgentConnectionInfo ConnectionInfo { get; set; }
	}
}
