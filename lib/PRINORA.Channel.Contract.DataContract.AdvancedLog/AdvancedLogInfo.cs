using System.Runtime.Serialization;
using Tortevik.Net.DorneDex.Service.State.States.Business;

namespace PRINORA.Channel.Contract.DataContract.AdvancedLog
{
	/// <summary>The advanced (diagnostic) log: whether it is on, its level, and where its file is.</summary>
	[DataContract]
	public class AdvancedLogInfo
	{
		[DataMember]
		public bool IsActive { get; set; }

		[DataMember]
		public PrinoraAdvancedLogLevel LogLevel { get; set; }

		[DataMember]
		public string PathOfLog { get; set; }
	}
}
