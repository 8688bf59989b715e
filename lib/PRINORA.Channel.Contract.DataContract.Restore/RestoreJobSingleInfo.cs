using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>The one file a restore job restores from, and the name to restore it under.</summary>
	[DataContract]
	public class RestoreJobSingleInfo
	{
		[DataMember]
		public string ObjectName { get; set; }

		[DataMember]
		public string PathToFile { get; set; }

		[DataMember]
		public bool IsUseRenaming { get; set; }

		[DataMember]
		public string RenameTo { get; set; }
	}
}
