/*
 * Data contract holding an agent's id, name, working directory and a flag allowing an index on the
 * name.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	[DataContract]
	public class AgentSettings
	{
		[DataMember]
		public int AgentId { get; set; }

		[DataMember]
		public string AgentName { get; set; }

		[DataMember]
		public bool AllowAddIndexToName { get; set; }

		[DataMember]
		public string WorkingDirectory { get; set; }
	}
}
