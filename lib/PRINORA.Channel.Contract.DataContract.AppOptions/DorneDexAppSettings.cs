using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.AppOptions
{
	/// <summary>
	/// The agent's own settings as the apps and the command line edit them: the name it shows and
	/// the folder it works in.
	/// </summary>
	[DataContract]
	public class DorneDexAppSettings
	{
		[DataMember]
		public string AgentName { get; set; }

		[DataMember]
		public string WorkingDirectory { get; set; }
	}
}
