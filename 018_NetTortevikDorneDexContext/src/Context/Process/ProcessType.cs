using System.Runtime.Serialization;
namespace Net.Tortevik.DorneDex.Context.Context.Process
{
	/// <summary>
	/// Serialized by member name; both sides must share the same set.
	/// </summary>
	[DataContract]
	public enum ProcessType
	{
		[EnumMember]
		CliProcess,
		[EnumMember]
		ConfigProcess
	}
}
