using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The outcome of an import or export of the agent's configuration.
	/// </summary>
	[DataContract]
	public class InoutConfigurationInfo
	{
		[DataMember]
		public ConfigurationOperationType OperationType { get; set; }

		[DataMember]
		public bool IsSuccess { get; set; }

		[DataMember]
		public string ErrorMessage { get; set; }
	}
}
