/*
 * Links a job to a notification channel, with flags for notifying on success and on failure and a
 * byte array of backup type codes.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Notification
{
	[DataContract]
	public class JobNotificationChannelInfo
	{
		[DataMember]
		public int? JobId { get; set; }

		[DataMember]
		public bool IsSuccessEnabled { get; set; }

		[DataMember]
		public bool IsFailureEnabled { get; set; }

		[DataMember]
		public byte[] BackupTypes { get; set; }

		[DataMember]
		public NotificationChannelShortInfo NotificationChannelShortInfo { get; set; }
	}
}
