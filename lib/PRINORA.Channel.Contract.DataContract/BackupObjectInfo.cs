using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobLog;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// A backed-up object of a run: its id, kind and names, where it lies, its sizes (and the
	/// archive's size as text), and whether it succeeded.
	/// </summary>
	[DataContract]
	public class BackupObjectInfo : JobObjectBaseInfo
	{
		[DataMember]
		public long ObjectId { get; set; }

		[DataMember]
		public ObjectType ObjectType { get; set; }

		[DataMember]
		public string FullObjectName { get; set; }

		[DataMember]
		public DestinationPlacePointInfo DestinationPlacePoint { get; set; }

		[DataMember]
		public long Size { get; set; }

		[DataMember]
		public long ArchiveSize { get; set; }

		[DataMember]
		public string StringSize { get; set; }

		[DataMember]
		public bool IsSuccess { get; set; }
	}
}
