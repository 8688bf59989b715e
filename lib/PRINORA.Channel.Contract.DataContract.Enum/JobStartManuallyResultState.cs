using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// What a job started by hand found missing (flags), or OK when it started with all it needs.
	/// </summary>
	[System.Flags]
	[DataContract]
	public enum JobStartManuallyResultState
	{
		[EnumMember]
		None = 0,

		[EnumMember]
		DbListEmpty = 1,

		[EnumMember]
		DestinationListEmpty = 2,

		[EnumMember]
		OK = 4,
		// The desktop app's names for the same states (not members of the contract: the
		// service sends the flags above).
		StartListNull = DbListEmpty,
		DestinationListNull = DestinationListEmpty,
		DestinationAndDestinationListNull = DbListEmpty | DestinationListEmpty
	}
}
