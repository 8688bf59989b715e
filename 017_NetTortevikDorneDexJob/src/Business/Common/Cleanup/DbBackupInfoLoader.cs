/*
 * Parses a backup file name into a CleanupDestinationItem holding the database name, backup time
 * and backup type. The name is matched first against a pattern with date and time (yyyyMMddHHmm),
 * then against a date-only pattern. Both patterns require one of the extensions passed to the
 * constructor. Names that match neither, have no date part or give an impossible date produce
 * null.
 */
using System;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup
{
	[Obsolete]
	public class DbBackupInfoLoader
	{
		public DbBackupInfoLoader(string fileExtensions)
		{
			FileExtentions = fileExtensions;
		}

		public CleanupDestinationItem GetDbBackupInfo(IDestinationFileInfo destinationFileInfo, string fileName = null)
		{
			if (destinationFileInfo == null && fileName == null)
			{
				throw new InvalidOperationException($"{nameof(destinationFileInfo)} and {nameof(fileName)} can't be null both.");
			}

			// fileName is used in place of the file's own Name whenever it is given. Example: with
			// extensions "bak", "Sales202401311530diff.bak" gives db "Sales", 2024-01-31 15:30 and
			// suffix "diff".
			var re = Regex.Match(fileName ?? destinationFileInfo.Name, FileRegDateAndTime);
			if (!re.Success)
			{
				re = Regex.Match(fileName ?? destinationFileInfo.Name, FileRegDate);
			}

			CleanupDestinationItem result;
			if (re.Success)
			{
				var dbGroup = re.Groups["db"];
				var db = dbGroup != null && dbGroup.Success ? dbGroup.Value : string.Empty;
				var year = ParseInt(re.Groups["year"], -1);
				var month = ParseInt(re.Groups["month"], -1);
				var day = ParseInt(re.Groups["day"], -1);

				// A missing or non-numeric year, month or day rejects the name.
				if (year == -1 || month == -1 || day == -1)
				{
					result = null;
				}
				else
				{
					// A date-only name gets 23:59 by default, so "Sales20240131.bak" gives
					// 2024-01-31 23:59.
					var hour = ParseInt(re.Groups["hour"], 23);
					var min = ParseInt(re.Groups["minute"], 59);
					var typeGroup = re.Groups["type"];
					var backupType = JobHelper.GetBackupTypeBySuffix(typeGroup != null && typeGroup.Success ? typeGroup.Value : string.Empty);

					DateTime? backupAt;
					try
					{
						// The constructor throws for values such as month 13, hour 24 or 31 April;
						// such a name yields null instead of an exception.
						backupAt = new DateTime(year, month, day, hour, min, 0);
					}
					catch (Exception)
					{
						backupAt = null;
					}

					result = backupAt.HasValue
						         ? new CleanupDestinationItem
						           {
							           ObjectName = db,
							           BackupAt = backupAt.Value,
							           SqlBackupType = backupType,
							           BackupFileInfo = destinationFileInfo
						           }
						         : null;
				}
			}
			else
			{
				result = null;
			}

			return result;
		}

		private static int ParseInt(System.Text.RegularExpressions.Group group, int defValue)
		{
			int result;
			if (group != null && group.Success)
			{
				if (!int.TryParse(group.Value, out result))
				{
					result = defValue;
				}
			}
			else
			{
				result = defValue;
			}

			return result;
		}

		#region Propertyes: File Name Patterns

		public string FileExtentions { get; }

		string _fileReg1;
		/// <summary>
		/// Built once on first use. The doubled braces keep \d{4} and similar from being read by
		/// string.Format. FileExtentions is inserted as regex text, so "bak|trn" accepts either
		/// extension, and a dot in it matches any character.
		/// </summary>
		protected string FileRegDateAndTime => _fileReg1 ?? (_fileReg1 = string.Format(@"(?'db'.+?)(?'year'\d{{4}})(?'month'\d{{2}})(?'day'\d{{2}})(?'hour'\d{{2}})(?'minute'\d{{2}})(?'type'diff|log|logcopy|fullcopy)?\.({0})", FileExtentions));

		string _fileReg2;
		protected string FileRegDate => _fileReg2 ?? (_fileReg2 = string.Format(@"(?'db'.+?)(?'year'\d{{4}})(?'month'\d{{2}})(?'day'\d{{2}})(?'type'diff|log|logcopy|fullcopy)?\.({0})", FileExtentions));

		#endregion
	}
}
