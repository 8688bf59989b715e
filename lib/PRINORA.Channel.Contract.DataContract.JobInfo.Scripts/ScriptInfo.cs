using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.Scripts
{
	/// <summary>One script a job runs before or after its backup, and its place in the order.</summary>
	[DataContract]
	public class ScriptInfo
	{
		[DataMember]
		public string Script { get; set; }

		[DataMember]
		public int Order { get; set; }
	}
}
