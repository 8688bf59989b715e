using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Defs.Storage;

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

		/// <summary>Settings node ("Agent" in the settings folder) that keeps the identity.</summary>
		public const string SettingsNodeName = "Agent";

		/// <summary>
		/// The stored identity; throws when none is stored (the service then starts unregistered).
		/// </summary>
		public static AgentIdentificator Load()
		{
			var node = new SettingsStorage().CreateNode(SettingsNodeName);
			var guid = node.GetString(nameof(AgentGuid));
			if (string.IsNullOrEmpty(guid))
				throw new InvalidOperationException("No agent identificator is stored.");
			var isSystemName = node.GetString(nameof(IsSystemName));
			return new AgentIdentificator
			{
				AgentGuid = Guid.Parse(guid),
				AgentId = node.GetInt32(nameof(AgentId)),
				AgentKey = node.GetString(nameof(AgentKey)),
				AgentName = node.GetString(nameof(AgentName)),
				IsSystemName = string.IsNullOrEmpty(isSystemName) ? (bool?)null : bool.Parse(isSystemName),
				IsActive = node.GetBool(nameof(IsActive)),
			};
		}

		/// <summary>
		/// Stores this identity in the settings node, for Load.
		/// </summary>
		public void Save()
		{
			var node = new SettingsStorage().CreateNode(SettingsNodeName);
			node.SetString(nameof(AgentGuid), AgentGuid.ToString());
			node.SetInt32(nameof(AgentId), AgentId);
			node.SetString(nameof(AgentKey), AgentKey ?? string.Empty);
			node.SetString(nameof(AgentName), AgentName ?? string.Empty);
			node.SetString(nameof(IsSystemName), IsSystemName?.ToString() ?? string.Empty);
			node.SetBool(nameof(IsActive), IsActive);
		}

		public override string ToString()
		{
			return $"{nameof(AgentGuid)}: \"{AgentGuid}\"; {nameof(AgentId)}: \"{AgentId}\"; {nameof(AgentName)}: \"{AgentName}\"; {nameof(IsActive)}: \"{IsActive}\"";
		}
	}
}
