using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// The agent as the service keeps it: who it is, whether it is active, its profile and the
	/// private label it shows.
	/// </summary>
	[DataContract]
	public class AgentInfo
	{
		[DataMember]
		public AgentIdentificator Identificator { get; set; }

		[DataMember]
		public bool IsActive { get; set; }

		[DataMember]
		public AgentProfile Profile { get; set; }

		[DataMember]
		public PrivateLabelInfo PrivateLabel { get; set; }

		public override string ToString()
		{
			return $"{nameof(Identificator)}: \"{Identificator}\"; {nameof(IsActive)}: \"{IsActive}\"";
		}
	}
}
