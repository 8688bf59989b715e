using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;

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

		public JobItemsModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			LoadJobItemsCommand = CommandFactory.Create(p => Load());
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

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void Load()
		{
			var password = AppModel.Instance.AppPassword?.ToPlainString();
			var infos = Channel.RunF(s => s.GetAllJobs(password)).GetValueOrThrow() ?? new JobShortInfo[0];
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
	}
}
