using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// How an action the desktop apps asked for (a restore, a download of the MySQL tools...) ended.
	/// </summary>
	[DataContract]
	public enum ActionResult
	{
		[EnumMember]
		Success = 0,

		[EnumMember]
		Error = 1,

		[EnumMember]
		Cancel = 2,

		[EnumMember]
		UserCancel = 3,

		[EnumMember]
		AutorizationError = 4
	}
}
