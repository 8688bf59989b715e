using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>Whether a scheduled restore job keeps the downloaded files on the local disk.</summary>
	[DataContract]
	public class RestoreJobScheduleOptionsInfo
	{
		[DataMember]
		public bool KeepFilesLocal { get; set; }
	}
}
