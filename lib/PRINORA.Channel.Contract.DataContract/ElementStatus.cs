using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// Whether an element shown in the desktop apps (a destination, a connection...) is usable.
	/// The numbers are those of the service's element states (Messages.Data.Common.ElementStatus:
	/// Ok, Message, Warning, Error), which are cast to these.
	/// </summary>
	[DataContract]
	public enum ElementStatus
	{
		[EnumMember]
		Success = 0,

		[EnumMember]
		Message = 1,

		[EnumMember]
		Warning = 2,

		[EnumMember]
		Error = 3
	}
}
