/*
 * Data contract for an agent registration request, with a ToString that renders each field as a
 * quoted name:value pair.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	[DataContract]
	public class RegisterAgentRequest
	{
		public override string ToString()
		{
			// A null AgentVersion prints as empty quotes.
			return $"{nameof(AgentName)}:\"{AgentName}\"; {nameof(AllowAddIndexToName)}:\"{AllowAddIndexToName}\"; " +
			       $"{nameof(AgentVersion)}:\"{AgentVersion}\"";
		}

		[DataMember]
		public string AgentName { get; set; }

		[DataMember]
		public AgentVersion AgentVersion { get; set; }

		[DataMember]
		public bool AllowAddIndexToName { get; set; }
	}
}
