using System;
using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Schedule
{
	/// <summary>A backup plan: how often each kind of backup runs (full, differential, log, incremental), with its name.</summary>
	public class ScheduleBackupPlanModel : ModelBase, ICloneable
	{
		private string _name = string.Empty;
		private ObservableCollection<ScheduleBackupInfoModel> _backupInfos = new ObservableCollection<ScheduleBackupInfoModel>();

		public string Name
		{
			get { return _name; }
			set { SetField(ref _name, value ?? string.Empty); }
		}

		public ObservableCollection<ScheduleBackupInfoModel> BackupInfos
		{
			get { return _backupInfos; }
			set { SetField(ref _backupInfos, value ?? new ObservableCollection<ScheduleBackupInfoModel>()); }
		}

		/// <summary>The entry of that kind of backup, or null.</summary>
		public ScheduleBackupInfoModel this[global::PRINORA.Channel.Contract.DataContract.BackupType backupType]
			=> BackupInfos.FirstOrDefault(x => x.BackupType == backupType);

		public object Clone()
		{
			return new ScheduleBackupPlanModel
			{
				Name = Name,
				BackupInfos = new ObservableCollection<ScheduleBackupInfoModel>(BackupInfos.Select(x => (ScheduleBackupInfoModel)x.Clone()))
			};
		}
	}
}
