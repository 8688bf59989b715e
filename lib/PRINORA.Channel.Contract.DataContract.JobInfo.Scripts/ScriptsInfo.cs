using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Scripts
{
	/// <summary>Whether a job runs scripts, and which before and after its backup.</summary>
	[DataContract]
	public class ScriptsInfo
	{
		[DataMember]
		public bool IsEnabled { get; set; }

		[DataMember]
		public ScriptInfo[] Before { get; set; }

		[DataMember]
		public ScriptInfo[] After { get; set; }
	}
}
