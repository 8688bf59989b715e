using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>This computer as the agent shows it: its name, and whether that is the system's own name.</summary>
	[DataContract]
	public class AppInfo
	{
		[DataMember]
		public string ComputerName { get; set; }

		[DataMember]
		public bool IsSystemName { get; set; }
	}
}
