using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// Who this agent is: its installation guid, and, once registered with the web service, its
	/// id, key and name. An agent without a key is not registered.
	/// </summary>
	[DataContract]
	public class AgentIdentificator
	{
		public AgentIdentificator()
		{
		}

		/// <summary>
		/// A registered agent as the web service describes it; a null guid leaves it empty.
		/// </summary>
		public AgentIdentificator(int agentId, string agentKey, Guid? agentGuid, string agentName, bool isActive)
		{
			AgentId = agentId;
			AgentKey = agentKey;
			AgentGuid = agentGuid ?? Guid.Empty;
			AgentName = agentName;
			IsActive = isActive;
		}

		[DataMember]
		public Guid AgentGuid { get; set; }

		[DataMember]
		public int AgentId { get; set; }

		[DataMember]
		public string AgentKey { get; set; }

		[DataMember]
		public string AgentName { get; set; }

		/// <summary>
		/// Whether the agent name is the machine's own (null: not known).
		/// </summary>
		[DataMember]
		public bool? IsSystemName { get; set; }

		[DataMember]
		public bool IsActive { get; set; }

		/// <summary>
		/// The web service account the agent belongs to.
		/// </summary>
		[DataMember]
		public AccountInfo AccountInfo { get; set; }

		/// <summary>
		/// Token of the agent's connection to the web service.
		/// </summary>
		[DataMember]
		public string AccessToken { get; set; }

		public bool IsUnregistered => string.IsNullOrEmpty(AgentKey);

		/// <summary>
		/// A new, unregistered agent: a new installation guid, no id, key nor name, not active.
		/// </summary>
		public static AgentIdentificator CreateUnregistered()
		{
			return new AgentIdentificator { AgentGuid = Guid.NewGuid() };
		}

		public override string ToString()
		{
			return $"{nameof(AgentGuid)}: \"{AgentGuid}\"; {nameof(AgentId)}: \"{AgentId}\"; {nameof(AgentName)}: \"{AgentName}\"; {nameof(IsActive)}: \"{IsActive}\"";
		}
	}
}
