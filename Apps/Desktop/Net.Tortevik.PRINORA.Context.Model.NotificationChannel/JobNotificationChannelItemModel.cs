/*
 * Holds one job's notification channel as the job page edits it: whether it fires on success
 * and/or failure, the backup types it covers, and a settings model that
 * NotificationChannelSettingsModel.Create makes for the channel's type. Items come from the
 * service through FromContract, are copied for editing with Clone, take edits back with Load and
 * go back to the service with ToContract. The job id is either fixed at construction or read from
 * the job's info model each time it is asked for.
 */
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;
using PRINORA.Channel.Contract.DataContract.Notification;

namespace Net.Tortevik.PRINORA.Context.Model.NotificationChannel
{
	/// <summary>A notification channel of a job: which channel, on success and/or failure, and its settings.</summary>
	public class JobNotificationChannelItemModel : ModelBase
	{
		private readonly JobInfoModel _jobInfo;
		private readonly int? _jobId;
		private readonly DesktopChannelHandler _channel;
		private bool _isSuccessEnabled;
		/// <summary>
		/// A new item notifies on failure and not on success.
		/// </summary>
		private bool _isFailureEnabled = true;
		/// <summary>
		/// Kept as received and passed on unchanged; null goes to the service as an empty array.
		/// </summary>
		private byte[] _backupTypes;
		private NotificationChannelSettingsModel _settings;

		public JobNotificationChannelItemModel(int? jobId, NotificationChannelType notificationChannelType, DesktopChannelHandler channel = null)
		{
			_jobId = jobId;
			_channel = channel;
			Settings = NotificationChannelSettingsModel.Create(this, notificationChannelType, channel);
		}

		/// <summary>A channel of the job whose info this is (the job page's); its settings are set by the caller.</summary>
		public JobNotificationChannelItemModel(JobInfoModel jobInfo, DesktopChannelHandler channel = null)
		{
			// Settings stays null here, so NotificationChannelType reads Unknown until the caller
			// sets it.
			_jobInfo = jobInfo;
			_channel = channel;
		}

		/// <summary>
		/// Read through the job info on every call, so a change to that model's id shows up here
		/// too.
		/// </summary>
		public int? JobId => _jobInfo != null ? _jobInfo.JobId : _jobId;

		public NotificationChannelType NotificationChannelType => Settings?.NotificationChannelType ?? NotificationChannelType.Unknown;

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

		public NotificationChannelSettingsModel Settings
		{
			get { return _settings; }
			set { SetField(ref _settings, value); }
		}

		/// <summary>A copy to edit (its settings too); <see cref="Load"/> takes the edits back.</summary>
		public JobNotificationChannelItemModel Clone()
		{
			// The copy is built the same way as this item, so it keeps following the same job info
			// or fixed id.
			var copy = _jobInfo != null ? new JobNotificationChannelItemModel(_jobInfo, _channel) : new JobNotificationChannelItemModel(_jobId, NotificationChannelType, _channel);
			copy.Load(this);
			return copy;
		}

		/// <summary>Takes another item's values (an edited copy's).</summary>
		public void Load(JobNotificationChannelItemModel other)
		{
			IsSuccessEnabled = other.IsSuccessEnabled;
			IsFailureEnabled = other.IsFailureEnabled;
			_backupTypes = other._backupTypes;
			// Settings are rebuilt, not shared: the other item's settings go through ToContract
			// and FromContract into a new model owned by this item. This needs other.Settings to
			// be set.
			var settings = NotificationChannelSettingsModel.Create(this, other.NotificationChannelType, _channel);
			settings.FromContract(other.Settings.ToContract());
			Settings = settings;
		}

		public JobNotificationChannelInfo ToContract()
		{
			return new JobNotificationChannelInfo
			{
				JobId = JobId,
				IsSuccessEnabled = IsSuccessEnabled,
				IsFailureEnabled = IsFailureEnabled,
				BackupTypes = _backupTypes ?? new byte[0],
				NotificationChannelShortInfo = new NotificationChannelShortInfo
				{
					Id = Settings.NotificationChannelId ?? 0,
					Name = Settings.Name,
					NotificationChannelType = NotificationChannelType
				}
			};
		}

		/// <summary>A channel of the job as the service gave it (its settings are loaded by its window).</summary>
		public static JobNotificationChannelItemModel FromContract(JobInfoModel jobInfo, JobNotificationChannelInfo info, DesktopChannelHandler channel = null)
		{
			var model = new JobNotificationChannelItemModel(jobInfo, channel)
			{
				IsSuccessEnabled = info.IsSuccessEnabled,
				IsFailureEnabled = info.IsFailureEnabled,
				_backupTypes = info.BackupTypes
			};
			// A missing short info is replaced by a default one, so settings are still made, for
			// the type's default value.
			var shortInfo = info.NotificationChannelShortInfo ?? new NotificationChannelShortInfo();
			var settings = NotificationChannelSettingsModel.Create(model, shortInfo.NotificationChannelType, channel);
			settings.NotificationChannelId = shortInfo.Id;
			settings.Name = shortInfo.Name;
			model.Settings = settings;
			return model;
		}
	}
}
