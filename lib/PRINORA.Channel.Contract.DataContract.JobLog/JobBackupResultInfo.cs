using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract.JobLog
{
	/// <summary>How the backup of one object of a run ended.</summary>
	[DataContract]
	public class JobBackupResultInfo
	{
		/// <summary>
		/// Does not implement IExtensibleDataObject, so members a newer sender adds are dropped on
		/// a round trip.
		/// </summary>
		[DataMember]
		public long ObjectId { get; set; }

		[DataMember]
		public ObjectType ObjectType { get; set; }

		[DataMember]
		public string ObjectName { get; set; }

		[DataMember]
		public string FullObjectName { get; set; }

		/// <summary>
		/// An undefined BackupObjectStatus value makes deserialization throw.
		/// </summary>
		[DataMember]
		public BackupObjectStatus BackupObjectStatus { get; set; }
	}
}
