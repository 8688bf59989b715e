using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Notification;

namespace Net.Tortevik.PRINORA.Context.Model.NotificationChannel
{
	/// <summary>A notification channel of a job: which channel, on success and/or failure, and its settings.</summary>
	public class JobNotificationChannelItemModel : ModelBase
	{
		private bool _isSuccessEnabled;
		private bool _isFailureEnabled = true;

		public JobNotificationChannelItemModel(int? jobId, NotificationChannelType notificationChannelType, DesktopChannelHandler channel = null)
		{
			JobId = jobId;
			NotificationChannelType = notificationChannelType;
			Settings = new NotificationChannelSettingsModel(this, channel);
		}

		public int? JobId { get; }

		public NotificationChannelType NotificationChannelType { get; }

		public bool IsSuccessEnabled
		{
			get { return _isSuccessEnabled; }
			set { SetField(ref _isSuccessEnabled, value); }
		}

		public bool IsFailureEnabled
		{
			get { return _isFailureEnabled; }
			set { SetField(ref _isFailureEnabled, value); }
		}

		public NotificationChannelSettingsModel Settings { get; }

		public JobNotificationChannelInfo ToContract()
		{
			return new JobNotificationChannelInfo
			{
				JobId = JobId,
				IsSuccessEnabled = IsSuccessEnabled,
				IsFailureEnabled = IsFailureEnabled,
				NotificationChannelShortInfo = new NotificationChannelShortInfo
				{
					Id = Settings.NotificationChannelId ?? 0,
					Name = Settings.Name,
					NotificationChannelType = NotificationChannelType
				}
			};
		}
	}
}
