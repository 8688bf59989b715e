using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// An import or an export of the agent's configuration.
	/// </summary>
	[DataContract]
	public enum ConfigurationOperationType
	{
		[EnumMember]
		Import = 0,

		[EnumMember]
		Export = 1
	}
}
