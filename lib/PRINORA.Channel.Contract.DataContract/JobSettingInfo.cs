using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>
	/// The settings of a backup job as the desktop app's job page reads them (LoadJobSettings):
	/// its name and kind, what it backs up, its schedule, its server connection, the account it
	/// runs under, its destinations and its notification channels. HasValue is false for a job that has no data (the other
	/// members are then null).
	/// </summary>
	[DataContract]
	public class JobSettingInfo : BaseJobSettingsInfo
	{
		[DataMember]
		public JobMetaInfo JobMetaInfo { get; set; }

		[DataMember]
		public BackupJobInfo JobInfo { get; set; }

		[DataMember]
		public ScheduleInfo.ScheduleInfo ScheduleInfo { get; set; }

		[DataMember]
		public CredentialsShortInfo Credentials { get; set; }

		[DataMember]
		public SystemCredentialsInfo SystemCredentials { get; set; }

		[DataMember]
		public JobLinkDestinationShortInfo[] Destinations { get; set; }

		/// <summary>The job's notification channels, with what each reports.</summary>
		[DataMember]
		public Notification.JobNotificationChannelInfo[] NotificationChannels { get; set; }
	}
}
