using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// Whether an element shown in the desktop apps (a destination, a connection...) is usable.
	/// </summary>
	[DataContract]
	public enum ElementStatus
	{
		[EnumMember]
		Success = 0,

		[EnumMember]
		Error = 1
	}
}
