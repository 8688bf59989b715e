using System.Runtime.Serialization;
using System;

namespace PRINORA.Channel.Contract.DataContract.ScheduleInfo
{
	/// <summary>A job's schedule as the desktop apps edit it: on or off, from when, each kind of backup's schedule, the days of the week and of the month, the daily business hours, and whether missed runs are made up.</summary>
	[DataContract]
	public class ScheduleInfo
	{
		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public DateTime StartAt { get; set; }

		[DataMember]
		public BackupInfo FullBackup { get; set; }

		[DataMember]
		public BackupInfo DiffBackup { get; set; }

		[DataMember]
		public BackupInfo LogTranBackup { get; set; }

		[DataMember]
		public BackupInfo IncBackup { get; set; }

		[DataMember]
		public BusinessDays BusinessDays { get; set; }

		[DataMember]
		public DaysOfMonthInfo DaysOfMonth { get; set; }

		[DataMember]
		public bool AllowedDailyBusinessTime { get; set; }

		[DataMember]
		public DateTime DailyBusinessTimeStart { get; set; }

		[DataMember]
		public DateTime DailyBusinessTimeEnd { get; set; }

		[DataMember]
		public bool RunMissedBackup { get; set; }
	}
}
