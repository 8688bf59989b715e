/*
 * Holds the default values for a job destination's settings, builds a fresh settings object from
 * them, and offers extension checks that tell whether existing settings still match those
 * defaults.
 */
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
	public static class DefaultJobDestinationSettings
	{
		public const bool DefaultFullBackupType = true;
		public const bool DefaultDiffBackupType = true;
		public const bool DefaultTranBackupType = true;
		public const bool DefaultIncBackupType = true;
		public const bool DefaultFolderBackupType = true;

		public const int DefaultKeepMonths = 6;
		public const int DefaultKeepDays = 0;

		public const int DefaultIncKeepMonths = 0;
		public const int DefaultIncKeepDays = 0;

		public const JobDestinationType DefaultJobDestinationType = JobDestinationType.Common;

		public const bool DefaultIsUploadSpeedLimitEnabled = false;
		public const long DefaultMaxUploadSpeedKilobytesPerSecond = 1024;

		/// <summary>
		/// Settings count as default only when all backup types are on (or absent), incremental
		/// retention is 0 months and 0 days (or absent), the type is Common, and the upload limit
		/// is off with its ceiling still 1024. KeepInfo and GfsKeepInfo are not examined. For
		/// example, IncKeepInfo of 3 months, or a limit that is off but set to 2048, gives false.
		/// </summary>
		public static bool IsDefault(this JobDestinationSettings settings)
		{
			if ((settings.BackupTypes == null || settings.BackupTypes.IsDefault()) && 
				(settings.IncKeepInfo == null || settings.IncKeepInfo.IsDefaultKeepSettings()) &&
				settings.JobDestinationType == JobDestinationType.Common &&
				!settings.IsUploadSpeedLimitEnabled && settings.MaxUploadSpeedKilobytesPerSecond == DefaultMaxUploadSpeedKilobytesPerSecond)
			{
				return true;
			}
			return false;
		}

		public static bool IsDefault(this BackupTypes backupTypes)
		{
			// True only when all five flags are set, as in the defaults, where each is true.
			return backupTypes.Full && backupTypes.Diff && backupTypes.Tran && backupTypes.Folder && backupTypes.Inc;
		}

		public static bool IsDefaultKeepSettings(this KeepInfo info)
		{
			// Matches the incremental default of 0 and 0; the general KeepInfo default of 6 months
			// would fail this check.
			return info.Months == 0 && info.Days == 0;
		}

		/// <summary>
		/// Each call builds new BackupTypes, KeepInfo, IncKeepInfo and GfsKeepInfo objects, so a
		/// caller can change the result without affecting other callers.
		/// </summary>
		public static JobDestinationSettings CreateDefaultJobDestionationSettings()
		{
			return new JobDestinationSettings()
			{
				BackupTypes = new BackupTypes()
				{
					Full = DefaultFullBackupType,
					Diff = DefaultDiffBackupType,
					Tran = DefaultTranBackupType,
					Folder = DefaultFolderBackupType,
					Inc = DefaultIncBackupType,
				},

				KeepInfo = new KeepInfo()
				{
					Months = DefaultKeepMonths,
					Days = DefaultKeepDays
				},

				IncKeepInfo = new KeepInfo()
				{
					Months = DefaultIncKeepMonths,
					Days = DefaultIncKeepDays
				},

				GfsKeepInfo = new GfsKeepInfo()
				{
					WeeklyWeeks = 1,
					MonthlyMonths = 1,
					YearlyYears = 1,
					YearlyAnchorMonth = 1,
				},

				JobDestinationType = DefaultJobDestinationType,

				ErrorOnFileValidation = true,
				UseCleanupScanMode = true,
				SearchInSubfolders = false,

				IsUploadSpeedLimitEnabled = DefaultIsUploadSpeedLimitEnabled,
				MaxUploadSpeedKilobytesPerSecond = DefaultMaxUploadSpeedKilobytesPerSecond,
			};
		}
	}
}
