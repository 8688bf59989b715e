using System;
using System.Linq;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Tortevik.SqlServerMeta.ServerFeature;
using Xunit;

namespace Tests.Job
{
	/// <summary>Retention: which backups a cleanup finds on a destination and which of them it deletes.</summary>
	public class RetentionTests
	{
		private static readonly DateTime At = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Local);

		/// <summary>
		/// A backup is named as the job names it (object, time suffix of the output format, type
		/// suffix, archive extension); the cleanup reads name, time and type back from it. Names
		/// without a full date (day of month, day of week) are not backups it can date: they are
		/// overwritten, never deleted.
		/// </summary>
		[Theory]
		[InlineData(OutputFileFormat.DateAndTime, SqlBackupType.Diff, ".zip", true)]
		[InlineData(OutputFileFormat.DateAndTime, SqlBackupType.LogTranCopy, ".z01", true)]
		[InlineData(OutputFileFormat.Date, SqlBackupType.Full, ".zip", false)]
		[InlineData(OutputFileFormat.DayOfMonth, SqlBackupType.Full, ".zip", null)]
		[InlineData(OutputFileFormat.DayOfWeek, SqlBackupType.LogTran, ".zip", null)]
		public void BackupName_IsReadBackByTheCleanup(OutputFileFormat format, SqlBackupType type, string extension, bool? withTime)
		{
			var name = "sales_db" + format.GetFileSuffix(At) + type.GetBackupSuffix() + extension;
			var helper = new BackupFileNameHelper(new LocalPostgreSqlServerFeatures().GetBackupFileExtensionPatterns());

			var info = helper.GetBackupFileInfo(name);

			if (withTime == null)
			{
				Assert.Null(info);
				return;
			}
			Assert.Equal("sales_db", info.ObjectName);
			Assert.Equal(type, info.SqlBackupType);
			Assert.Equal(withTime.Value, info.ContainsTimeInfo);
			Assert.Equal((withTime.Value ? At : At.Date).ToUniversalTime(), info.BackupAt);
			Assert.Equal(extension, info.Extension);
		}
			private static CleanupDestinationItem Item(string name, SqlBackupType type, int day, int hour)
			=> new CleanupDestinationItem { ObjectName = name, SqlBackupType = type, BackupAt = new DateTime(2024, 3, day, hour, 0, 0, DateTimeKind.Utc) };

		/// <summary>F1 L1 D1 L2 | F2 L3 D2 L4, a full on the 1st and 3rd, a diff on the 2nd and 4th, a log six hours after each.</summary>
		private static readonly CleanupDestinationItem[] Chain =
		{
			Item("F1", SqlBackupType.Full, 1, 0), Item("L1", SqlBackupType.LogTran, 1, 6), Item("D1", SqlBackupType.Diff, 2, 0), Item("L2", SqlBackupType.LogTran, 2, 6),
			Item("F2", SqlBackupType.FullCopy, 3, 0), Item("L3", SqlBackupType.LogTranCopy, 3, 6), Item("D2", SqlBackupType.Diff, 4, 0), Item("L4", SqlBackupType.LogTran, 4, 6),
		};

		/// <summary>
		/// Backups older than the keep period go, but never one that the first backup after the
		/// barrier still needs to be restored: a full needs nothing older, a diff its full, a log
		/// its full and the diff after it. A copy-only log counts as a log; a copy-only full is no
		/// base, so the diff after it still needs the full before it; with ignoreFull the fulls and
		/// copy-only fulls are kept.
		/// </summary>
		[Theory]
		[InlineData(2, 12, false, "L1")]
		[InlineData(2, 12, true, "L1")]
		[InlineData(3, 12, false, "L1 D1 L2 F2 L3")]
		[InlineData(4, 3, false, "L1 D1 L2 F2 L3")]
		[InlineData(4, 3, true, "L1 D1 L2 L3")]
		[InlineData(1, 3, false, "")]
		[InlineData(5, 0, false, "")]
		public void Selector_DeletesWhatNoLaterBackupNeeds(int day, int hour, bool ignoreFull, string deleted)
		{
			var selector = new SelectorBackupForCleanupByFileName(Chain);

			var result = selector.GetBackupForCleanup(new DateTime(2024, 3, day, hour, 0, 0, DateTimeKind.Utc), ignoreFull);

			Assert.Equal(deleted, string.Join(" ", result.OrderBy(x => x.BackupAt).Select(x => x.ObjectName)));
		}

		/// <summary>
		/// Grandfather-father-son: of the cleanup's candidates, the first full backup of each
		/// week, month and year still inside its tier's period stays; diffs never do.
		/// </summary>
		[Theory]
		[InlineData(2, 0, 0, "0401 0506 0603 0611d 0618")]
		[InlineData(0, 2, 0, "0401 0610 0611d 0617 0618")]
		[InlineData(0, 0, 1, "0506 0603 0610 0611d 0617 0618")]
		[InlineData(2, 2, 1, "0611d 0618")]
		[InlineData(0, 0, 0, "0401 0506 0603 0610 0611d 0617 0618")]
		public void Gfs_KeepsTheFirstFullOfEachPeriod(int weeks, int months, int years, string deleted)
		{
			var candidates = new[] { "0401", "0506", "0603", "0610", "0611d", "0617", "0618" }.Select(x => new CleanupDestinationItem
			{
				ObjectName = x,
				SqlBackupType = x.EndsWith("d") ? SqlBackupType.Diff : SqlBackupType.Full,
				BackupAt = new DateTime(2024, int.Parse(x.Substring(0, 2)), int.Parse(x.Substring(2, 2)), 1, 0, 0, DateTimeKind.Local),
			});
			var keep = new GfsKeepInfo { WeeklyEnabled = weeks > 0, WeeklyWeeks = weeks, MonthlyEnabled = months > 0, MonthlyMonths = months, YearlyEnabled = years > 0, YearlyYears = years, YearlyAnchorMonth = 1 };

			var result = GfsRetentionHelper.ExceptProtected(candidates, keep, new DateTime(2024, 6, 20, 12, 0, 0, DateTimeKind.Local));

			Assert.Equal(deleted, string.Join(" ", result.Select(x => x.ObjectName)));
		}
	}
}
