using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo
{
	/// <summary>
	/// What a backup job backs up (its databases) and with which options, as the user edits it.
	/// What the page does not edit (compression, folders, scripts...) is kept as the service
	/// gave it and sent back unchanged.
	/// </summary>
	public class BackupJobInfoModel : JobInfoModel, IWithDatabaseItems
	{
		private readonly DesktopChannelHandler _channel;
		private DatabaseItemsModel _databaseItems = new DatabaseItemsModel();
		private BackupJobInfo _loaded = new BackupJobInfo();

		public BackupJobInfoModel(DesktopChannelHandler channel = null)
			: base(channel)
		{
			_channel = channel;
			_scriptsInfo = new ScriptsInfoModel(this);
			_emailInfo = new EmailInfoModel(channel);
		}

		private EmailInfoModel _emailInfo;

		/// <summary>The job's mail.</summary>
		public EmailInfoModel EmailInfo
		{
			get { return _emailInfo; }
			set
			{
				var emailInfo = value ?? new EmailInfoModel();
				emailInfo.JobId = JobId;
				SetField(ref _emailInfo, emailInfo);
			}
		}

		protected override void OnJobIdChanged(int? jobId)
		{
			if (_emailInfo != null)
			{
				_emailInfo.JobId = jobId;
			}
		}

		private ScriptsInfoModel _scriptsInfo;

		/// <summary>The scripts the job runs before and after its backup.</summary>
		public ScriptsInfoModel ScriptsInfo
		{
			get { return _scriptsInfo; }
			set { SetField(ref _scriptsInfo, value ?? new ScriptsInfoModel(this)); }
		}

		public DatabaseItemsModel DatabaseItems
		{
			get { return _databaseItems; }
			set { SetField(ref _databaseItems, value ?? new DatabaseItemsModel()); }
		}

		private Folder.FolderItemsModel _folderItems = new Folder.FolderItemsModel();

		/// <summary>The folders the job backs up (written into the folder backup loaded with the job).</summary>
		public Folder.FolderItemsModel FolderItems
		{
			get { return _folderItems; }
			private set { SetField(ref _folderItems, value); }
		}

		/// <summary>Takes the job's info as the service gave it.</summary>
		public void Load(BackupJobInfo info)
		{
			_loaded = info ?? new BackupJobInfo();
			var data = _loaded.DataBackupInfo;
			var databases = new DatabaseItemsModel(_channel) { CredentialsId = DatabaseItems.CredentialsId, AllNonSystemDatabases = data?.AllNonSystemDatabases ?? false };
			foreach (var db in data?.DataBases ?? new DbInfo[0])
			{
				databases.Databases.Add(new DatabaseModel(db.Name, db.IsSystem) { IsSelected = true });
			}
			DatabaseItems = databases;
			FolderItems = Folder.FolderItemsModel.FromContract(_loaded);
			BackupOptions = BaseBackupOptionsModel.FromContract(_loaded.BackupOptionsInfo);
			ScriptsInfo = ScriptsInfoModel.FromContract(_loaded.ScriptsInfo, this);
			EmailInfo = EmailInfoModel.FromContract(_loaded.EmailInfo, JobId, _channel);
			CompressionInfo = Compression.CompressionInfoModel.FromContract(_loaded.CompressionInfo);
		}

		/// <summary>The job's compression and encryption as the page edits them.</summary>
		public Compression.CompressionInfoModel CompressionInfo
		{
			get { return _compressionInfo; }
			private set { SetField(ref _compressionInfo, value); }
		}

		private Compression.CompressionInfoModel _compressionInfo = new Compression.CompressionInfoModel();

		/// <summary>The job's info as the service takes it: the databases chosen and the options.</summary>
		public BackupJobInfo ToContract()
		{
			var items = DatabaseItems;
			var data = _loaded.DataBackupInfo ?? new DataBackupInfo();
			return new BackupJobInfo
			{
				EmailInfo = EmailInfo.ToContract(),
				CompressionInfo = CompressionInfo.ToContract(),
				FolderBackupInfo = _loaded.FolderBackupInfo,
				CommonBackupOptionsInfo = _loaded.CommonBackupOptionsInfo,
				ScriptsInfo = ScriptsInfo.ToContract(),
				BackupOptionsInfo = BackupOptions?.ToContract() ?? _loaded.BackupOptionsInfo,
				DataBackupInfo = new DataBackupInfo
				{
					AllNonSystemDatabases = items.AllNonSystemDatabases,
					ExcludeDatabases = data.ExcludeDatabases,
					DataBases = items.Databases.Where(x => x.IsSelected).Select(x => new DbInfo { Name = x.Name, IsSystem = x.IsSystem }).ToArray()
				}
			};
		}

		protected override int Save(DesktopChannelHandler channel, int jobId)
		{
			var info = ToContract();
			return channel.RunF(s => s.SaveBackupJobInfo(jobId, info)).GetValueOrThrow();
		}
	}
}
