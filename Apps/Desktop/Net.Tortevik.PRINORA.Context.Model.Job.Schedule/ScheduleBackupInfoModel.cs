using System;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Schedule
{
	/// <summary>
	/// How often one kind of backup runs: on or off, every <see cref="Hours"/> and
	/// <see cref="Minutes"/>. The service keeps the interval in seconds.
	/// </summary>
	public class ScheduleBackupInfoModel : ModelBase, ICloneable
	{
		private bool _isEnabled;
		private int _hours;
		private int _minutes;

		public ScheduleBackupInfoModel(BackupType backupType)
		{
			BackupType = backupType;
		}

		public BackupType BackupType { get; }

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { SetField(ref _isEnabled, value); }
		}

		public int Hours
		{
			get { return _hours; }
			set
			{
				// Hours have no upper limit. Minutes of 60 or more must be carried into hours by
				// the caller.
				if (value < 0) throw new ArgumentOutOfRangeException(nameof(Hours), value, "The hours of an interval can't be negative.");
				SetField(ref _hours, value);
			}
		}

		public int Minutes
		{
			get { return _minutes; }
			set
			{
				if (value < 0 || value > 59) throw new ArgumentOutOfRangeException(nameof(Minutes), value, "The minutes of an interval go from 0 to 59.");
				SetField(ref _minutes, value);
			}
		}

		public TimeSpan Interval => new TimeSpan(Hours, Minutes, 0);

		public static ScheduleBackupInfoModel Create(BackupType backupType, bool isEnabled, int hours, int minutes = 0)
		{
			return new ScheduleBackupInfoModel(backupType) { IsEnabled = isEnabled, Hours = hours, Minutes = minutes };
		}

		public static ScheduleBackupInfoModel FromContract(BackupType backupType, BackupInfo info)
		{
			// A missing or negative interval reads as 0. For example, 5430 seconds gives 1 hour 30
			// minutes, and the leftover 30 seconds are dropped.
			var seconds = Math.Max(0, info?.Interval ?? 0);
			return Create(backupType, info?.Enabled ?? false, seconds / 3600, seconds % 3600 / 60);
		}

		public BackupInfo ToContract()
		{
			// The interval is saved in seconds (1 h 30 min is 5400), always with the Direct
			// schedule type.
			return new BackupInfo
			{
				Enabled = IsEnabled,
				Interval = (int)Interval.TotalSeconds,
				ScheduleType = ScheduleType.Direct
			};
		}

		public object Clone()
		{
			// Going through Create runs the range checks again.
			return Create(BackupType, IsEnabled, Hours, Minutes);
		}
	}
}
