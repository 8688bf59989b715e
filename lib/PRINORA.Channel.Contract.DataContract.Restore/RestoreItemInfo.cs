using System.Runtime.Serialization;
using System;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>One object a restore job restores: the object, the point in time, and the name to restore it under.</summary>
	[DataContract]
	public class RestoreItemInfo
	{
		[DataMember]
		public string RestoreObjectName { get; set; }

		[DataMember]
		public DateTime TimeStamp { get; set; }

		[DataMember]
		public bool IsUseRenaming { get; set; }

		[DataMember]
		public string RenameTo { get; set; }
	}
}
