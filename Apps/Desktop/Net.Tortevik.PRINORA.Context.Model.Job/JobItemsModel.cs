using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.Restore;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>
	/// The job list of the main window: <see cref="LoadJobItemsCommand"/> reads the jobs from the
	/// service with the app's password of this session (a protected app lists nothing without
	/// it); jobs still listed keep their items, so the selection stays.
	/// </summary>
	public class JobItemsModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private ObservableCollection<JobItemModel> _jobs = new ObservableCollection<JobItemModel>();
		private JobItemModel _selectedItem;
		private BaseJobSettingsModel _selectedJob;
		private BaseJobSettingsModel _openedJob;
		private ResponseCode _responseCode;

		public JobItemsModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			LoadJobItemsCommand = CommandFactory.Create(p => Load());
			LoadJobSettingsCommand = CommandFactory.Create(p => LoadJobSettings(p as JobItemModel), p => p is JobItemModel);
			CreateBackupJobCommand = CommandFactory.Create(p => CreateBackupJob(p as string));
		}

		public ObservableCollection<JobItemModel> Jobs
		{
			get { return _jobs; }
			private set { SetField(ref _jobs, value); }
		}

		public JobItemModel SelectedItem
		{
			get { return _selectedItem; }
			set { SetField(ref _selectedItem, value); }
		}

		/// <summary>The settings of the job chosen in the list.</summary>
		public BaseJobSettingsModel SelectedJob
		{
			get { return _selectedJob; }
			set { SetField(ref _selectedJob, value); }
		}

		/// <summary>The settings of the job whose page is open.</summary>
		public BaseJobSettingsModel OpenedJob
		{
			get { return _openedJob; }
			set { SetField(ref _openedJob, value); }
		}

		public DelegateCommand LoadJobItemsCommand { get; }

		/// <summary>Opens the job given as parameter (a <see cref="JobItemModel"/>): reads its settings from the service.</summary>
		public DelegateCommand LoadJobSettingsCommand { get; }

		/// <summary>Creates a backup job (the parameter, if any, is its name), stores it and opens it.</summary>
		public DelegateCommand CreateBackupJobCommand { get; }

		/// <summary>Why the last job list holds less than asked (a protected app without its password).</summary>
		public ResponseCode ResponseCode
		{
			get { return _responseCode; }
			set { SetField(ref _responseCode, value); }
		}

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void Load()
		{
			var password = AppModel.Instance.AppPassword?.ToPlainString();
			var response = Channel.RunF(s => s.GetAllJobs(password));
			var infos = response.GetValueOrThrow() ?? new JobShortInfo[0];
			ResponseCode = response.Code;
			var old = Jobs.ToDictionary(x => x.JobId);
			var jobs = new ObservableCollection<JobItemModel>();
			foreach (var info in infos)
			{
				if (old.TryGetValue(info.JobId, out var item) && item.ContractJobType == info.JobType)
				{
					item.Update(info);
				}
				else
				{
					item = new JobItemModel(info, () => Channel);
				}
				jobs.Add(item);
			}
			Jobs = jobs;
			if (SelectedItem != null && !jobs.Contains(SelectedItem))
			{
				SelectedItem = null;
			}
		}
	
		private void LoadJobSettings(JobItemModel item)
		{
			var info = Channel.RunF(s => s.LoadJobSettings(item.JobId)).GetValueOrThrow();
			if (info == null || !info.HasValue)
			{
				item.IsDeleted = true;
				return;
			}
			var job = ToModel(item, info, Channel);
			job.JobItems = this;
			SelectedItem = item;
			SelectedJob = job;
			OpenedJob = job;
		}

		/// <summary>The page's model of a job from its settings as the service gave them.</summary>
		public static BaseJobSettingsModel ToModel(JobItemModel item, BaseJobSettingsInfo info, DesktopChannelHandler channel)
		{
			if (info is RestoreJobSettingsInfo restore)
			{
				var restoreJob = new RestoreJobSettingsModel(item.JobId, channel) { JobName = item.JobName, RestoreJobInfo = restore.RestoreJobInfo };
				restoreJob.JobCredentials.Load(restore.Credentials);
				return restoreJob;
			}
			var settings = info as JobSettingInfo ?? new JobSettingInfo();
			BaseJobSettingsModel job;
			if (item.JobType.Value == JobType.Maintenance)
			{
				var maintenance = new MaintenanceJobSettingsModel(item.JobId, channel);
				maintenance.JobInfo.Load(settings.JobInfo);
				job = maintenance;
			}
			else
			{
				var backup = new BackupJobSettingsModel(item.JobId, channel, item.JobType.Value);
				backup.JobInfo.Load(settings.JobInfo);
				backup.JobInfo.NotificationChannels.Load(backup.JobInfo, settings.NotificationChannels);
				backup.SystemCredentials = SystemCredentialsModel.FromContract(settings.SystemCredentials, channel);
				foreach (var link in (settings.Destinations ?? new JobLinkDestinationShortInfo[0]).Where(x => x.Destination != null).OrderBy(x => x.Ord))
				{
					backup.DestinationItems.JobDestinationItems.Add(new JobDestinationItemModel(link.Destination.Id, link.Destination.Name, link.Destination.DestinationType));
				}
				job = backup;
			}
			job.JobName = settings.JobMetaInfo?.Name ?? item.JobName;
			job.ScheduleInfo = Schedule.ScheduleInfoModel.FromContract(item.JobId, settings.ScheduleInfo, channel);
			job.JobCredentials.Load(settings.Credentials);
			return job;
		}

		private void CreateBackupJob(string name)
		{
			var job = new BackupJobSettingsModel(null, _channel) { JobName = string.IsNullOrWhiteSpace(name) ? "New job" : name, JobItems = this };
			job.SaveJobMetaInfoCommand.Execute();
			// Its schedule, off, with the typical plan (a full backup each day), so switching it on saves.
			job.ScheduleInfo.SaveScheduleCommand.Execute();
			Load();
			// Its page starts from what the service answers for it (its defaults, compression among them).
			LoadJobSettings(Jobs.First(x => x.JobId == job.JobId));
		}
	}
}
