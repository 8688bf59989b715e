using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Schedule
{
	/// <summary>
	/// The schedule of a backup job as the user edits it: on or off, from when, the backup plan
	/// (how often each kind of backup runs), on which week days and month days, within which
	/// hours, and whether missed backups run later. <see cref="CalcSchedulePlan"/> lists the next
	/// backups it makes (<see cref="SchedulePlan"/>); <see cref="SaveScheduleCommand"/> gives it to
	/// the service, <see cref="RescheduleCommand"/> has the service plan the job again.
	/// </summary>
	public class ScheduleInfoModel : ModelBase, ICloneable
	{
		/// <summary>How many backups the plan lists, and how far ahead it looks.</summary>
		public const int PlanSize = 20;
		/// <summary>
		/// The plan looks at most 31 days past its start.
		/// </summary>
		public static readonly TimeSpan PlanHorizon = TimeSpan.FromDays(31);

		private readonly DesktopChannelHandler _channel;
		private bool _isEnabled;
		/// <summary>
		/// A new schedule starts today at midnight, with a daily window from 9:00 to 18:00 and all
		/// seven days on.
		/// </summary>
		private DateTime _startAt = DateTime.Today;
		private ScheduleBackupPlanModel _backupInfos = new ScheduleBackupPlanModel();
		private BusinessDays _businessDays = AllDays();
		private bool _isDaysOfMonthEnabled;
		private string _daysOfMonth = string.Empty;
		private bool _allowedDailyBusinessTime;
		private DateTime _dailyBusinessTimeStart = DateTime.Today.AddHours(9);
		private DateTime _dailyBusinessTimeEnd = DateTime.Today.AddHours(18);
		private bool _runMissedBackup;
		private IList<NextExecutionPoint> _schedulePlan = new List<NextExecutionPoint>();

		/// <param name="channel">The channel to the service; null: the app's.</param>
		public ScheduleInfoModel(int? jobId, DesktopChannelHandler channel = null)
		{
			JobId = jobId;
			_channel = channel;
			// The plan is computed from the clock when the command runs. Changing fields doesn't
			// recompute it.
			CalcSchedulePlan = CommandFactory.Create(p => SchedulePlan = CalculatePlan(DateTime.Now));
			// Saving and rescheduling need a job that has an id.
			SaveScheduleCommand = CommandFactory.Create(p => Save(), p => JobId != null);
			RescheduleCommand = CommandFactory.Create(p => Reschedule(), p => JobId != null);
		}

		public int? JobId { get; set; }

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { SetField(ref _isEnabled, value); }
		}

		public DateTime StartAt
		{
			get { return _startAt; }
			set { SetField(ref _startAt, value); }
		}

		public ScheduleBackupPlanModel BackupInfos
		{
			get { return _backupInfos; }
			// Null is replaced with an empty plan, so BackupInfos is never null.
			set { SetField(ref _backupInfos, value ?? new ScheduleBackupPlanModel()); }
		}

		public BusinessDays BusinessDays
		{
			get { return _businessDays; }
			// Null is replaced with all seven days on.
			set { SetField(ref _businessDays, value ?? AllDays()); }
		}

		public bool IsDaysOfMonthEnabled
		{
			get { return _isDaysOfMonthEnabled; }
			set { SetField(ref _isDaysOfMonthEnabled, value); }
		}

		/// <summary>Days of the month, as "1, 15, 28-31".</summary>
		public string DaysOfMonth
		{
			get { return _daysOfMonth; }
			// Null becomes an empty string.
			set { SetField(ref _daysOfMonth, value ?? string.Empty); }
		}

		public bool AllowedDailyBusinessTime
		{
			get { return _allowedDailyBusinessTime; }
			set { SetField(ref _allowedDailyBusinessTime, value); }
		}

		public DateTime DailyBusinessTimeStart
		{
			get { return _dailyBusinessTimeStart; }
			set { SetField(ref _dailyBusinessTimeStart, value); }
		}

		public DateTime DailyBusinessTimeEnd
		{
			get { return _dailyBusinessTimeEnd; }
			set { SetField(ref _dailyBusinessTimeEnd, value); }
		}

		public bool RunMissedBackup
		{
			get { return _runMissedBackup; }
			set { SetField(ref _runMissedBackup, value); }
		}

		/// <summary>The next backups the schedule makes, as last calculated.</summary>
		public IList<NextExecutionPoint> SchedulePlan
		{
			get { return _schedulePlan; }
			private set { SetField(ref _schedulePlan, value); }
		}

		public DelegateCommand CalcSchedulePlan { get; }

		public DelegateCommand SaveScheduleCommand { get; }

		public DelegateCommand RescheduleCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		/// <summary>
		/// The days of <see cref="DaysOfMonth"/>. Throws FormatException for a part that is not a
		/// day (1 to 31) or a range of days.
		/// </summary>
		public static ISet<int> ParseDaysOfMonth(string days)
		{
			var result = new SortedSet<int>();
			// For example, "1, 15, 28-31" gives 1, 15 and 28 through 31. Ranges are inclusive and
			// duplicates collapse. "1 - 5" splits on its spaces, and the lone "-" is rejected.
			foreach (var part in (days ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var bounds = part.Split('-');
				// NumberStyles.None rejects signs and spaces, so "-3", "3-" and "3-4-5" all fail.
				// A single day gives the same first and last bound.
				if (bounds.Length > 2 || !int.TryParse(bounds[0], NumberStyles.None, CultureInfo.InvariantCulture, out var first)
					|| !int.TryParse(bounds[bounds.Length - 1], NumberStyles.None, CultureInfo.InvariantCulture, out var last)
					|| first < 1 || last > 31 || first > last)
				{
					throw new FormatException("Not a day of the month or a range of days: \"" + part + "\".");
				}
				for (var day = first; day <= last; day++)
				{
					result.Add(day);
				}
			}
			return result;
		}

		/// <summary>What keeps the schedule from being saved, or null.</summary>
		public string Validate()
		{
			// A schedule that is off is never rejected, whatever its other fields hold.
			if (!IsEnabled)
			{
				return null;
			}
			if (!BackupInfos.BackupInfos.Any(x => x.IsEnabled && x.Interval > TimeSpan.Zero))
			{
				return "Turn on at least one kind of backup, with an interval.";
			}
			if (!AllBusinessDays(BusinessDays).Any())
			{
				return "Choose at least one day of the week.";
			}
			if (IsDaysOfMonthEnabled)
			{
				try
				{
					// The count is 0 only when no part is given, e.g. an empty string or
					// separators only.
					if (ParseDaysOfMonth(DaysOfMonth).Count == 0)
					{
						return "Enter the days of the month.";
					}
				}
				catch (FormatException ex)
				{
					return ex.Message;
				}
			}
			// Only the times of day are compared, so the window can't cross midnight.
			if (AllowedDailyBusinessTime && DailyBusinessTimeStart.TimeOfDay >= DailyBusinessTimeEnd.TimeOfDay)
			{
				return "The daily time must start before it ends.";
			}
			return null;
		}

		/// <summary>
		/// The next backups from <paramref name="now"/> on (at most <see cref="PlanSize"/>, within
		/// <see cref="PlanHorizon"/>): each enabled kind repeats from <see cref="StartAt"/> at its
		/// interval; a time is kept on the chosen week days (and month days), within the daily
		/// hours when those are set. When kinds fall at the same time, the larger backup runs
		/// (full before differential, differential before incremental and log).
		/// </summary>
		public IList<NextExecutionPoint> CalculatePlan(DateTime now)
		{
			var plan = new List<NextExecutionPoint>();
			// An off or invalid schedule gives an empty plan rather than an exception.
			if (!IsEnabled || Validate() != null)
			{
				return plan;
			}
			var monthDays = IsDaysOfMonthEnabled ? ParseDaysOfMonth(DaysOfMonth) : null;
			var weekDays = new HashSet<DayOfWeek>(AllBusinessDays(BusinessDays));
			// Nothing earlier than now or than StartAt is listed.
			var from = now > StartAt ? now : StartAt;
			var until = from + PlanHorizon;
			var byTime = new SortedDictionary<DateTime, BackupType>();
			foreach (var info in BackupInfos.BackupInfos.Where(x => x.IsEnabled && x.Interval > TimeSpan.Zero))
			{
				var interval = info.Interval;
				// This finds the first repetition at or after from. For example, with StartAt at
				// 00:00, a 5 h interval and from at 07:00, ceil(7 / 5) = 2 steps gives 10:00.
				var steps = from > StartAt ? (long)Math.Ceiling((from - StartAt).Ticks / (double)interval.Ticks) : 0;
				// Times stay on StartAt plus whole intervals. A time that is filtered out is
				// skipped, not moved to the next allowed moment. The horizon end is inclusive.
				for (var time = StartAt + new TimeSpan(interval.Ticks * steps); time <= until; time += interval)
				{
					// Both ends of the daily window are inclusive.
					if (!weekDays.Contains(time.DayOfWeek) || monthDays != null && !monthDays.Contains(time.Day)
						|| AllowedDailyBusinessTime && (time.TimeOfDay < DailyBusinessTimeStart.TimeOfDay || time.TimeOfDay > DailyBusinessTimeEnd.TimeOfDay))
					{
						continue;
					}
					// The lower rank wins a shared time. On equal ranks the kind met first stays.
					if (!byTime.TryGetValue(time, out var other) || Rank(info.BackupType) < Rank(other))
					{
						byTime[time] = info.BackupType;
					}
				}
			}
			// The sorted dictionary keeps times in order, so Take keeps the earliest.
			plan.AddRange(byTime.Take(PlanSize).Select(x => new NextExecutionPoint { NextExecution = x.Key, BackupType = x.Value }));
			return plan;
		}

		public ScheduleInfo ToContract()
		{
			return new ScheduleInfo
			{
				Enabled = IsEnabled,
				StartAt = StartAt,
				FullBackup = (BackupInfos[BackupType.Full] ?? ScheduleBackupInfoModel.Create(BackupType.Full, false, 24)).ToContract(),
				DiffBackup = (BackupInfos[BackupType.Diff] ?? ScheduleBackupInfoModel.Create(BackupType.Diff, false, 12)).ToContract(),
				LogTranBackup = (BackupInfos[BackupType.LogTran] ?? ScheduleBackupInfoModel.Create(BackupType.LogTran, false, 1)).ToContract(),
				IncBackup = (BackupInfos[BackupType.Inc] ?? ScheduleBackupInfoModel.Create(BackupType.Inc, false, 1)).ToContract(),
				BusinessDays = CloneDays(BusinessDays),
				DaysOfMonth = new DaysOfMonthInfo { IsEnabled = IsDaysOfMonthEnabled, Days = DaysOfMonth },
				AllowedDailyBusinessTime = AllowedDailyBusinessTime,
				DailyBusinessTimeStart = DailyBusinessTimeStart,
				DailyBusinessTimeEnd = DailyBusinessTimeEnd,
				RunMissedBackup = RunMissedBackup
			};
		}

		public static ScheduleInfoModel FromContract(int? jobId, ScheduleInfo info, DesktopChannelHandler channel = null)
		{
			var model = new ScheduleInfoModel(jobId, channel);
			if (info == null)
			{
				// With no stored schedule, the model takes a clone of the second typical plan, so
				// editing it leaves the list entry unchanged.
				model.BackupInfos = (ScheduleBackupPlanModel)new ScheduleTypicalPlanModel(model).PlanList[1].Clone();
				return model;
			}
			model.IsEnabled = info.Enabled;
			model.StartAt = info.StartAt;
			model.BackupInfos = new ScheduleBackupPlanModel
			{
				BackupInfos = new ObservableCollection<ScheduleBackupInfoModel>
				{
					ScheduleBackupInfoModel.FromContract(BackupType.Full, info.FullBackup),
					ScheduleBackupInfoModel.FromContract(BackupType.Diff, info.DiffBackup),
					ScheduleBackupInfoModel.FromContract(BackupType.LogTran, info.LogTranBackup),
					ScheduleBackupInfoModel.FromContract(BackupType.Inc, info.IncBackup)
				}
			};
			// The days are copied here too, and missing days mean all seven.
			model.BusinessDays = info.BusinessDays == null ? AllDays() : CloneDays(info.BusinessDays);
			model.IsDaysOfMonthEnabled = info.DaysOfMonth?.IsEnabled ?? false;
			model.DaysOfMonth = info.DaysOfMonth?.Days;
			model.AllowedDailyBusinessTime = info.AllowedDailyBusinessTime;
			model.DailyBusinessTimeStart = info.DailyBusinessTimeStart;
			model.DailyBusinessTimeEnd = info.DailyBusinessTimeEnd;
			model.RunMissedBackup = info.RunMissedBackup;
			return model;
		}

		public object Clone()
		{
			// FromContract rebuilds exactly the four kinds. The plan is then replaced with a clone
			// of this model's own plan.
			var clone = FromContract(JobId, ToContract(), _channel);
			clone.BackupInfos = (ScheduleBackupPlanModel)BackupInfos.Clone();
			return clone;
		}

		private void Save()
		{
			var error = Validate();
			if (error != null)
			{
				throw new InvalidOperationException(error);
			}
			var info = ToContract();
			// The commands run this only with a JobId. Without one, Value throws
			// InvalidOperationException.
			var jobId = JobId.Value;
			Channel.RunF(s => s.SaveScheduleInfo(jobId, info)).GetValueOrThrow();
		}

		private void Reschedule()
		{
			var jobId = JobId.Value;
			Channel.RunF(s => s.RescheduleJob(jobId)).GetValueOrThrow();
		}

		/// <summary>
		/// A smaller rank wins a shared time. LogTran and any unlisted kind rank last.
		/// </summary>
		private static int Rank(BackupType type)
		{
			switch (type)
			{
				case BackupType.Full: return 0;
				case BackupType.Diff: return 1;
				case BackupType.Inc: return 2;
				default: return 3;
			}
		}

		private static IEnumerable<DayOfWeek> AllBusinessDays(BusinessDays days)
		{
			if (days.Sunday) yield return DayOfWeek.Sunday;
			if (days.Monday) yield return DayOfWeek.Monday;
			if (days.Tuesday) yield return DayOfWeek.Tuesday;
			if (days.Wednesday) yield return DayOfWeek.Wednesday;
			if (days.Thursday) yield return DayOfWeek.Thursday;
			if (days.Friday) yield return DayOfWeek.Friday;
			if (days.Saturday) yield return DayOfWeek.Saturday;
		}

		private static BusinessDays AllDays()
		{
			return new BusinessDays { Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true, Saturday = true, Sunday = true };
		}

		private static BusinessDays CloneDays(BusinessDays d)
		{
			return new BusinessDays { Monday = d.Monday, Tuesday = d.Tuesday, Wednesday = d.Wednesday, Thursday = d.Thursday, Friday = d.Friday, Saturday = d.Saturday, Sunday = d.Sunday };
		}
	}
}
