using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination
{
	/// <summary>
	/// The settings of one destination within one job, the same for every kind of destination:
	/// the folder, the backups it receives, how long they are kept, the role of the destination,
	/// the check after uploading (an error or a warning when it fails), cleanup and upload speed.
	/// </summary>
	[DataContract]
	public class JobDestinationSettings
	{
		[DataMember]
		public string Path { get; set; }

		[DataMember]
		public JobDestinationType JobDestinationType { get; set; }

		[DataMember]
		public BackupTypes BackupTypes { get; set; }

		[DataMember]
		public KeepInfo KeepInfo { get; set; }

		[DataMember]
		public KeepInfo IncKeepInfo { get; set; }

		[DataMember]
		public GfsKeepInfo GfsKeepInfo { get; set; }

		/// <summary>A failed check after uploading is an error when set, a warning otherwise.</summary>
		[DataMember]
		public bool ErrorOnFileValidation { get; set; }

		[DataMember]
		public bool UseCleanupScanMode { get; set; }

		[DataMember]
		public bool SearchInSubfolders { get; set; }

		[DataMember]
		public bool IsUploadSpeedLimitEnabled { get; set; }

		[DataMember]
		public long MaxUploadSpeedKilobytesPerSecond { get; set; }
	}
}
