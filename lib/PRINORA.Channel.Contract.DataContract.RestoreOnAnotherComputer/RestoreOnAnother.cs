using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.RestoreOnAnotherComputer
{
	/// <summary>A restore on another computer: the agent (by name) that restores.</summary>
	[DataContract]
	public class RestoreOnAnother
	{
		[DataMember]
		public string AgentName { get; set; }
	}
}
