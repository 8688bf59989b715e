using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// A connection to a database server (job credentials) and the agent it belongs to, with the
	/// state of both, as a restore sent through another agent checks them.
	/// </summary>
	[DataContract]
	public class AgentConnectionShortInfo
	{
		[DataMember]
		public int AgentId { get; set; }

		[DataMember]
		public string AgentName { get; set; }

		[DataMember]
		public bool AgentIsActive { get; set; }

		[DataMember]
		public bool AgentIsDeleted { get; set; }

		[DataMember]
		public long ConnectionId { get; set; }

		[DataMember]
		public string ConnectionName { get; set; }

		[DataMember]
		public bool ConnectionIsDeleted { get; set; }

		/// <summary>The kind of database server the connection goes to.</summary>
		[DataMember]
		public global::Tortevik.SqlServerMeta.ServerType ServerType { get; set; }
	}
}
