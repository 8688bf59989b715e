using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// An agent of the account as listed by the web service.
	/// </summary>
	[DataContract]
	public class AgentShortInfo
	{
		[DataMember]
		public string AgentName { get; set; }

		[DataMember]
		public bool IsActive { get; set; }

		[DataMember]
		public bool IsDeleted { get; set; }
	}
}
