using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// Whether the agent's jobs use scripts: command scripts (run by the system) and SQL scripts
	/// (run by the database server). The service's security state takes its first permissions from
	/// these.
	/// </summary>
	[DataContract]
	public class AgentScriptsInfo
	{
		[DataMember]
		public bool HasCmdScripts { get; set; }

		[DataMember]
		public bool HasSqlScripts { get; set; }
	}
}
