using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using PRINORA.Channel.Contract.DataContract.Destination.Azure;
using PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;

namespace PRINORA.Channel.Contract.DataContract.Destination
{
	/// <summary>
	/// A destination as the desktop apps edit it within a job: which job (none for a destination
	/// edited alone) and which stored destination (none for a new one), its settings in the job,
	/// and the state shown for it. Each kind of destination derives from this and adds its own
	/// access; a kind travels where this type is declared only when it is listed as a KnownType.
	/// </summary>
	[KnownType(typeof(JobDestinationFolderInfo))]
	[KnownType(typeof(JobDestinationFtpInfo))]
	[KnownType(typeof(JobDestinationAmazonS3Info))]
	[KnownType(typeof(JobDestinationS3CompatibleInfo))]
	[KnownType(typeof(JobDestinationAzureInfo))]
	[KnownType(typeof(JobDestinationBackBlazeInfoDto))]
	[KnownType(typeof(JobDestinationDropboxInfo))]
	[KnownType(typeof(JobDestinationGoogleDriveInfo))]
	[KnownType(typeof(JobDestinationBoxInfo))]
	[KnownType(typeof(JobDestinationOneDriveInfo))]
	[KnownType(typeof(JobDestinationOneDrive4BusinessInfo))]
	[KnownType(typeof(JobDestinationYandexDiskInfoDto))]
	[DataContract]
	public abstract class BaseJobDestintionInfo
	{
		[DataMember]
		public int? JobId { get; set; }

		[DataMember]
		public int? DestinationId { get; set; }

		/// <summary>The name of the stored destination.</summary>
		[DataMember]
		public string ConfigurationName { get; set; }

		/// <summary>The place of the destination among the job's destinations.</summary>
		[DataMember]
		public int Ord { get; set; }

		[DataMember]
		public JobDestinationSettings JobDestinationSettings { get; set; }

		/// <summary>True while the job settings are the defaults of this kind of destination.</summary>
		[DataMember]
		public bool IsDefaultAdvancedSetting { get; set; }

		/// <summary>Whether the destination can be used as it is (for example, still authorized).</summary>
		[DataMember]
		public ElementInfo ElementInfo { get; set; }
	}
}
