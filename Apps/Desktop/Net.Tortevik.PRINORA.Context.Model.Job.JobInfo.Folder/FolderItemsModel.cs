using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Folder
{
	/// <summary>
	/// The folders a job backs up, on the job's folder backup as the service gave it: whether it
	/// is on, and the folders (each change is written into that info, which the job's info sends
	/// back; the masks and backup kinds stay as they were).
	/// </summary>
	public class FolderItemsModel : ModelBase
	{
		private readonly FolderBackupInfo _info;

		/// <param name="info">The job's folder backup (null: a new one, sent by no one).</param>
		public FolderItemsModel(FolderBackupInfo info = null)
		{
			_info = info ?? new FolderBackupInfo();
			Folders = new ObservableCollection<FolderModel>((_info.FolderInfos ?? new FolderInfo[0]).Select(x => new FolderModel { Name = x.Name, Path = x.Path }));
			foreach (var folder in Folders)
			{
				folder.PropertyChanged += FolderChanged;
			}
			Folders.CollectionChanged += FoldersChanged;
		}

		/// <summary>The folders of the job's info (which gets a folder backup if it has none).</summary>
		public static FolderItemsModel FromContract(BackupJobInfo job)
		{
			return new FolderItemsModel(job.FolderBackupInfo ?? (job.FolderBackupInfo = new FolderBackupInfo()));
		}

		public bool Enabled
		{
			get { return _info.Enabled; }
			set { _info.Enabled = value; OnPropertyChanged(); }
		}

		public ObservableCollection<FolderModel> Folders { get; }

		private void FoldersChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (var folder in e.NewItems?.OfType<FolderModel>() ?? Enumerable.Empty<FolderModel>())
			{
				folder.PropertyChanged += FolderChanged;
			}
			Update();
		}

		private void FolderChanged(object sender, PropertyChangedEventArgs e)
		{
			Update();
		}

		private void Update()
		{
			_info.FolderInfos = Folders.Select(x => new FolderInfo { Name = x.Name, Path = x.Path }).ToArray();
		}
	}
}
