using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Schedule
{
	/// <summary>
	/// The typical backup plans a user may take for a schedule (<see cref="PlanList"/>; the
	/// second, a full backup each day, is the default), and the taking of one
	/// (<see cref="ApplyCommand"/>): the schedule gets a copy of it.
	/// </summary>
	public class ScheduleTypicalPlanModel : ModelBase
	{
		private readonly ScheduleInfoModel _schedule;
		private ScheduleBackupPlanModel _selectedPlan;

		public ScheduleTypicalPlanModel(ScheduleInfoModel schedule)
		{
			_schedule = schedule ?? throw new ArgumentNullException(nameof(schedule));
			PlanList = new List<ScheduleBackupPlanModel>
			{
				Plan("Full backup every 12 hours", 12, 0, 0),
				Plan("Full backup every day", 24, 0, 0),
				Plan("Full backup every day, differential every 6 hours, transaction log every hour", 24, 6, 1),
				Plan("Full backup every week, differential every day, transaction log every hour", 168, 24, 1)
			};
			SelectedPlan = PlanList[1];
			ApplyCommand = CommandFactory.Create(p => Apply((p as ScheduleBackupPlanModel) ?? SelectedPlan));
		}

		public IList<ScheduleBackupPlanModel> PlanList { get; }

		public ScheduleBackupPlanModel SelectedPlan
		{
			get { return _selectedPlan; }
			set { SetField(ref _selectedPlan, value); }
		}

		/// <summary>Gives the schedule a copy of the plan (the parameter, else the selected one).</summary>
		public DelegateCommand ApplyCommand { get; }

		private void Apply(ScheduleBackupPlanModel plan)
		{
			if (plan != null)
			{
				_schedule.BackupInfos = (ScheduleBackupPlanModel)plan.Clone();
			}
		}

		/// <summary>Full, differential and log intervals in hours; 0 leaves that kind off (incremental is off).</summary>
		private static ScheduleBackupPlanModel Plan(string name, int fullHours, int diffHours, int logHours)
		{
			return new ScheduleBackupPlanModel
			{
				Name = name,
				BackupInfos = new ObservableCollection<ScheduleBackupInfoModel>(new[]
				{
					ScheduleBackupInfoModel.Create(BackupType.Full, fullHours > 0, fullHours > 0 ? fullHours : 24),
					ScheduleBackupInfoModel.Create(BackupType.Diff, diffHours > 0, diffHours > 0 ? diffHours : 12),
					ScheduleBackupInfoModel.Create(BackupType.LogTran, logHours > 0, logHours > 0 ? logHours : 1),
					ScheduleBackupInfoModel.Create(BackupType.Inc, false, 1)
				})
			};
		}
	}
}
