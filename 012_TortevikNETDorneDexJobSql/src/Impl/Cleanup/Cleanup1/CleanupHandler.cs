/*
 * Decides which SQL Server backup files at a destination are old enough to delete, working only
 * from their file names. The nested DbBackupInfoLoader parses each destination file into a
 * DbBackupInfo holding a database or folder name, a timestamp and a backup type; names that match
 * neither pattern give null and are dropped. The two selection overrides compare those timestamps
 * with cutoffs derived from the keep settings and wrap each pick as a BackupFileInfo for the base
 * handler. The loader and its patterns are built lazily from the extension list and reused by
 * later calls on the same handler.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Cleanup1
{
	#region using...

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Text.RegularExpressions;

	using NLog;

	using Net.Tortevik.DorneDex.Defs;
	using Net.Tortevik.DorneDex.Job.Core;
	using Net.Tortevik.DorneDex.Destination.Core;

	using Tortevik.NET.DorneDex.Job.Sql.Business;

	#endregion

	public class CleanupHandler : CleanupHandlerBase
	{
		#region private fields...

		/// <summary>
		/// Created on the first read of BackupInfoLoader and kept, so both selectors share one
		/// loader and its cached patterns.
		/// </summary>
		private DbBackupInfoLoader _backupInfoLoader;
		private string _fileExts;

		#endregion

		#region Protected methods...

		protected override IEnumerable<string> DoGetBackupExtensions()
		{
			// These entries are regex fragments, not literal extensions: once FileExts strips the
			// dots they join into an alternation, so z\d also takes split-archive parts such as
			// .z1.
			return new[] { ".zip", ".z\\d", ".7z", ".zip.\\d", ".7z.\\d", ".exe", ".bak", ".bacpac" };
		}

		/// <summary>
		/// A file older than the full keep cutoff goes whatever its type. Otherwise a diff or log
		/// goes only if it passes the chain check below and is older than the incremental cutoff.
		/// Every other file is only counted for the trace line.
		/// </summary>
		protected override IEnumerable<IBackupFileInfo> SelectToDeleteDatabaseBackups(IJob job, IJobRunInfo runInfo, string databaseName, IDestinationFileInfo[] files, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo)
		{
			Log.Debug("{0}. Selecting database backups to delete. Job: \"{1}\"; Database: \"{2}\"; Files Count: \"{3}\"; DestinationType \"{4}\"; DestinationName: \"{5}\"; KeepInfo: \"{6}\"; IncKeepInfo: \"{7}\"", MethodBase.GetCurrentMethod().Name, 
				job.JobInfo.Name, databaseName, files.Length, destination.Name, destination.Configuration.Name, keepInfo, incKeepInfo);

			var res = new List<IBackupFileInfo>();
			// With all four keep values zero nothing is selected, so an unset policy deletes
			// nothing.
			if (keepInfo.KeepMonths == 0 && keepInfo.KeepDays == 0 && incKeepInfo.KeepMonths == 0 && incKeepInfo.KeepDays == 0)
				return res;

			var date = DateTime.Now;
			var diffLogExpire = incKeepInfo.GetExpiration(date);
			var infoLoader = BackupInfoLoader;
			// This is null when the full policy is zero, so only the diff and log rule can select.
			// Example: KeepMonths 1 and KeepDays 10 on 15 March give 5 February.
			var expireDate = (keepInfo.KeepMonths != 0 || keepInfo.KeepDays != 0) ? (DateTime?)date.AddMonths(-keepInfo.KeepMonths).AddDays(-keepInfo.KeepDays) : null;
			Log.Trace("{0}. ExpiryDate: \"{1}\"; DiffLogExpiryDate: \"{2}\"", MethodBase.GetCurrentMethod().Name, expireDate, diffLogExpire);
			// Files of every database in the folder are parsed here; the loop filters by name,
			// while the chain check searches this whole array again.
			var files1 = files.Select(infoLoader.GetDbBackupInfo).Where(x => x != null).ToArray();
			DbBackupInfo omittedFullLog = null, lastOmittedFullLog = null;
			var omittedLogCount = 0;
			// Names are compared ignoring case under the current culture, so Sales and SALES count
			// as one database.
			foreach (var info in files1.Where(x => databaseName.Equals(x.ObjectName, StringComparison.CurrentCultureIgnoreCase)))
			{
				// Once past this cutoff, full, copy and log files all go, chain or not.
				if (expireDate != null && info.BackupAt < expireDate.Value)
				{
					Log.Trace("{0}. Adding backup. Name: \"{1}\"", MethodBase.GetCurrentMethod().Name, info.BackupFileInfo.Name);
					res.Add(new BackupFileInfo
					{
						ObjectName = info.ObjectName,
						File = info.BackupFileInfo,
						BackupType = new DbSqlBackupType(info.BackupType),
						BackupAt = info.BackupAt
					});
				}
				else if (diffLogExpire != null && info.BackupType != SqlBackupType.Full && info.BackupType != SqlBackupType.Copy && info.BackupType != SqlBackupType.FullCopy)
				{
					// A diff or log goes only when a later full, full copy or diff exists for the
					// same database, so the chain for the newest restore point is kept even when
					// expired.
					if (files1.Any(x => databaseName.Equals(x.ObjectName, StringComparison.CurrentCultureIgnoreCase) && x.BackupAt > info.BackupAt && (x.BackupType == SqlBackupType.Full || x.BackupType == SqlBackupType.FullCopy || x.BackupType == SqlBackupType.Diff)))
					{
						// The cutoff here comes from incKeepInfo, not expireDate, so diffs and
						// logs can expire on a different schedule from full backups.
						if (info.BackupAt < diffLogExpire.Value)
						{
							Log.Trace("{0}. Adding backup. Name: \"{1}\"", MethodBase.GetCurrentMethod().Name, info.BackupFileInfo.Name);
							res.Add(new BackupFileInfo
							{
								ObjectName = info.ObjectName,
								File = info.BackupFileInfo,
								BackupType = new DbSqlBackupType(info.BackupType),
								BackupAt = info.BackupAt
							});
						}
						else
						{
							// The first, last and count of omitted files feed only the trace
							// message after the loop and do not change the result.
							if (omittedFullLog == null) 
								omittedFullLog = info;
							lastOmittedFullLog = info;
							omittedLogCount++;
						}
					}
					else
					{
						if (omittedFullLog == null) 
							omittedFullLog = info;
						lastOmittedFullLog = info;
						omittedLogCount++;
					}
				}
				else
				{
					if (omittedFullLog == null) 
						omittedFullLog = info;
					lastOmittedFullLog = info;
					omittedLogCount++;
				}
			}
			Log.Trace("{0}. FirstOmittedBackup: \"{1}\"; LastOmittedBackup: \"{2}\"; OmittedBackups: \"{3}\"", MethodBase.GetCurrentMethod().Name, 
				omittedFullLog == null ? string.Empty : omittedFullLog.BackupFileInfo.Name, lastOmittedFullLog == null ? string.Empty : lastOmittedFullLog.BackupFileInfo.Name, omittedLogCount);
			return res;
		}

		protected override IEnumerable<IBackupFileInfo> SelectToDeleteFolderBackup(IJob job, IJobRunInfo runInfo, string folderName, IDestinationFileInfo[] files, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo)
		{
			var res = new List<IBackupFileInfo>();

			// Only keepInfo applies here and incKeepInfo is never read; zero or negative values
			// select nothing. All file types of the folder are treated alike.
			if (keepInfo.KeepMonths > 0 || keepInfo.KeepDays > 0)
			{
				var infoLoader = BackupInfoLoader;
				var infos = files.Select(infoLoader.GetDbBackupInfo).Where(x => x != null).ToArray();
				var date = DateTime.Now;
				var expireDate = date.AddMonths(-keepInfo.KeepMonths).AddDays(-keepInfo.KeepDays);
				// A file must match the folder name ignoring case and be strictly older than the
				// cutoff, so a file stamped exactly at the cutoff stays.
				var tmp = infos.Where(x => folderName.Equals(x.ObjectName, StringComparison.CurrentCultureIgnoreCase) && x.BackupAt < expireDate).Select(x => new BackupFileInfo
					{
						ObjectName = x.ObjectName,
						BackupAt = x.BackupAt,
						File = x.BackupFileInfo,
						BackupType = new DbSqlBackupType(x.BackupType)
					}
				);
				res.AddRange(tmp);
			}
			return res;
		}

		#endregion

		#region Protected properties...

		protected DbBackupInfoLoader BackupInfoLoader { get { return _backupInfoLoader ?? (_backupInfoLoader = new DbBackupInfoLoader(FileExts)); } }

		protected string FileExts
		{
			get
			{
				// Joins the fragments with "|" and then removes every dot, so ".zip", ".7z" and
				// ".bak" become "zip|7z|bak", the alternation placed after \. in the loader's
				// patterns.
				return _fileExts ?? (_fileExts = BackupExtensions.Aggregate((res, x) => res + "|" + x)).Replace(".", string.Empty);
			}
		}

		#endregion

		#region Private properties...

		private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

		#endregion

		#region Nested types...

		/// <summary>
		/// Parses backup file names into DbBackupInfo with two patterns built from the extension
		/// alternation.
		/// </summary>
		public class DbBackupInfoLoader
		{
			#region Fields...

			private string _fileReg1;
			private string _fileReg2;

			#endregion

			#region Constructors...

			public DbBackupInfoLoader(string fileExtensions)
			{
				FileExtentions = fileExtensions;
			}

			#endregion

			#region public methods...

			public DbBackupInfo GetDbBackupInfo(IDestinationFileInfo destinationFileInfo)
			{
				// The minute-precision pattern is tried first, then the date-only one. Example:
				// "Sales202401311530diff.bak" gives Sales, 31 Jan 2024 15:30 and suffix diff;
				// "Sales20240131.bak" fails the first and gets 00:00 from the second.
				var m1 = Regex.Match(destinationFileInfo.Name, FileReg1);
				var m = m1.Success ? m1 : Regex.Match(destinationFileInfo.Name, FileReg2);
				DbBackupInfo res;
				if (m.Success)
				{
					var g = m.Groups["db"];
					var databaseName = g != null && g.Success ? g.Value  : string.Empty;
					// Groups a pattern lacks, such as hour and minute in the date-only one, are
					// unsuccessful and take the default. Digits that parse but are out of range,
					// such as month 13, make the DateTime constructor throw.
					int year = ParseInt(m.Groups["year"], 1800), month = ParseInt(m.Groups["month"], 1), day = ParseInt(m.Groups["day"], 1), hour = ParseInt(m.Groups["hour"], 0), minute = ParseInt(m.Groups["minute"], 0);
					var g1 = m.Groups["type"];
					// When the type group did not match, an empty suffix is passed, and
					// SqlServerHelper decides what type that means.
					var backupType = SqlServerHelper.GetBackupTypeBySuffix(g1 != null && g1.Success ? g1.Value : string.Empty);

					res = new DbBackupInfo
					{
						ObjectName = databaseName,
						BackupAt = new DateTime(year, month, day, hour, minute, 0),
						BackupType = backupType,
						BackupFileInfo = destinationFileInfo
					};
				}
				else
					res = null;
				return res;
			}

			#endregion

			#region private methods...

			/// <summary>
			/// Returns defValue for an absent or failed group, or for text that int.TryParse
			/// rejects.
			/// </summary>
			private static int ParseInt(Group group, int defValue)
			{
				int res;
				if (group != null && group.Success)
				{
					if (!int.TryParse(group.Value, out res))
						res = defValue;
				}
				else
					res = defValue;
				return res;
			}

			#endregion
			#region Properties...

			public string FileExtentions { get; private set; }

			/// <summary>
			/// The lazy db group takes the shortest prefix after which the rest of the pattern
			/// fits, so a name that itself contains digits still splits at a later stamp.
			/// </summary>
			protected string FileReg1 { get { return _fileReg1 ?? (_fileReg1 = string.Format(@"(?'db'.+?)(?'year'\d{{4}})(?'month'\d{{2}})(?'day'\d{{2}})(?'hour'\d{{2}})(?'minute'\d{{2}})(?'type'diff|log|logcopy|fullcopy)?\.({0})", FileExtentions)); } }

			protected string FileReg2 { get { return _fileReg2 ?? (_fileReg2 = string.Format(@"(?'db'.+?)(?'year'\d{{4}})(?'month'\d{{2}})(?'day'\d{{2}})(?'type'diff|log|logcopy|fullcopy)?\.({0})", FileExtentions)); } }

			#endregion
		}

		public class DbBackupInfo
		{
			public IDestinationFileInfo BackupFileInfo { get; set; }
			
			public SqlBackupType BackupType { get; set; }
			
			public string ObjectName { get; set; }
			
			public DateTime BackupAt { get; set; }
		}

		#endregion
	}
}
