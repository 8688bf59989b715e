/*
 * Data contract pairing an agent key and access token with version and application type.
 */
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Tools;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	[DataContract]
	public class AgentRegistrationInfo
	{
		[DataMember]
		public string AgentKey { get; set; }
		
		[DataMember]
		public string AccessToken { get; set; }

		/// <summary>
		/// Lacks DataMember, so serialization skips it.
		/// </summary>
		public string AgentName { get; set; }

		[DataMember]
		public AgentVersion AgentVersion { get; set; }

		[DataMember]
		public ApplicationType ApplicationType { get; set; }
	}
}
