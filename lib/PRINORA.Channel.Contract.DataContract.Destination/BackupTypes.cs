using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination
{
	/// <summary>
	/// Which kinds of backup a destination receives, one flag each.
	/// </summary>
	[DataContract]
	public class BackupTypes
	{
		[DataMember]
		public bool Full { get; set; }

		[DataMember]
		public bool Diff { get; set; }

		[DataMember]
		public bool Tran { get; set; }

		[DataMember]
		public bool Inc { get; set; }

		[DataMember]
		public bool Folder { get; set; }
	}
}
