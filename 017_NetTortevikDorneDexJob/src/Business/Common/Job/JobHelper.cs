/*
 * Maps backup types to and from the suffixes that end backup file names, and builds regular
 * expressions that split such a name into object name, date, optional time, suffix and extension.
 * Callers pass the extension part as a regex alternation; the overloads that take a sequence join
 * it with '|' first. Suffix lookup lower-cases its input, so suffix matching ignores case there.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using System.Text.RegularExpressions;
using System.Resources;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Job.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public static class JobHelper
    {
        /// <summary>
        /// Full backups carry no suffix, so a full backup's name ends with its date digits right
        /// before the extension.
        /// </summary>
        public const string FullBackupSuffix = "";
        public const string FullCopyBackupSuffix = "fullcopy";
        public const string DiffBackupSuffix = "diff";
        public const string LogTranBackupSuffix = "log";
        public const string LogTranCopyBackupSuffix = "logcopy";
        public const string IncBackupSuffix = "inc";
        /// <summary>
        /// Doubled braces and {0} are string.Format syntax: formatting turns {{4}} into {4} and
        /// puts the extension pattern at {0}. The type group lists diff, log, logcopy and fullcopy,
        /// but not inc.
        /// </summary>
        public const string FileRegFormatDateAndTime = @"(?'db'.+?)(?'year'\d{{4}})(?'month'\d{{2}})(?'day'\d{{2}})(?'hour'\d{{2}})(?'minute'\d{{2}})(?'type'" + DiffBackupSuffix + "|" + LogTranBackupSuffix + "|" + LogTranCopyBackupSuffix + "|" + FullCopyBackupSuffix + @")?\.({0})";
        public const string FileRegFormatDate = @"(?'db'.+?)(?'year'\d{{4}})(?'month'\d{{2}})(?'day'\d{{2}})(?'type'" + DiffBackupSuffix + "|" + LogTranBackupSuffix + "|" + LogTranCopyBackupSuffix + "|" + FullCopyBackupSuffix + @")?\.({0})";

        /// <summary>
        /// Full is left out because its suffix is empty; the optional suffix group in the patterns
        /// covers it.
        /// </summary>
        private static IEnumerable<string> EnumAllBackupFileNameSuffixes()
        {
            yield return FullCopyBackupSuffix;
            yield return DiffBackupSuffix;
            yield return LogTranBackupSuffix;
            yield return LogTranCopyBackupSuffix;
            yield return IncBackupSuffix;
        }

        private static string BackupFileNameSuffixesPattern => string.Join("|", EnumAllBackupFileNameSuffixes());

        /// <summary>
        /// The first pattern needs 12 digits (date plus hour and minute), the second only 8. The
        /// greedy objname backtracks, so the digits are taken from the end. Example:
        /// Sales202401311530diff.bak with \.bak gives objname Sales, 2024-01-31 15:30, suffix diff.
        /// The date-only pattern also matches that name, with objname Sales2024, so the order of
        /// the yielded patterns matters.
        /// </summary>
        private static readonly string[] BackupFileNameWithoutExtensionPatterns = new[]
        {
            @"(?'objname'.+)(?'year'\d{4})(?'month'\d{2})(?'day'\d{2})(?'hour'\d{2})(?'minute'\d{2})(?'suffix'" + BackupFileNameSuffixesPattern + @")?",
            @"(?'objname'.+)(?'year'\d{4})(?'month'\d{2})(?'day'\d{2})(?'suffix'" + BackupFileNameSuffixesPattern + @")?",
        };

        public static IEnumerable<string> EnumBackupFileNamePatterns(string fileExtensionsPattern)
        {
            foreach (var backupFileNamePattern in BackupFileNameWithoutExtensionPatterns)
            {
                // Anchored at both ends, and fn holds the name without the extension; no
                // RegexOptions are attached, so case handling is left to whoever runs the pattern.
                yield return "^(?'fn'" + backupFileNamePattern + ")(?'ext'" + fileExtensionsPattern + ")$";
            }
        }

        public static IEnumerable<string> EnumBackupFileNamePatterns(IEnumerable<string> fileExtensionPatterns)
        {
            // An empty sequence makes an empty ext alternation, which matches nothing, so names
            // without an extension would pass.
            var fileExtensionsPattern = string.Join("|", fileExtensionPatterns);
            foreach (var backupFileNamePattern in EnumBackupFileNamePatterns(fileExtensionsPattern))
            {
                yield return backupFileNamePattern;
            }
        }

        public static bool IsBackupFileNameExtensionValid(string fileName, string fileExtensionsPattern)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // Needs at least one character before the extension and ignores case. The pattern is
            // not escaped, so callers supply regex syntax such as \.bak.
            var validPattern = ".+(" + fileExtensionsPattern + ")$";
            return Regex.IsMatch(fileName, validPattern, RegexOptions.IgnoreCase);
        }

        public static bool IsBackupFileNameExtensionValid(string fileName, IEnumerable<string> fileExtensionPatterns)
        {
            return IsBackupFileNameExtensionValid(fileName, string.Join("|", fileExtensionPatterns));
        }

        /// <summary>
        /// Возвращает суффикс для имени файла.
        /// </summary>
        /// <param name="backupType">Тип бэкапа.</param>
        /// <returns>Суффикс.</returns>
        public static string GetBackupSuffix(this SqlBackupType backupType)
        {
            // Full, Folder and None all give an empty string; for the six named types
            // GetBackupTypeBySuffix maps the suffix back to the same type.
            return backupType switch
            {
                SqlBackupType.Full => FullBackupSuffix,
                SqlBackupType.FullCopy => FullCopyBackupSuffix,
                SqlBackupType.Diff => DiffBackupSuffix,
                SqlBackupType.LogTran => LogTranBackupSuffix,
                SqlBackupType.LogTranCopy => LogTranCopyBackupSuffix,
                SqlBackupType.Incremental => IncBackupSuffix,
                _ => string.Empty,
            };
        }

        public static SqlBackupType GetBackupTypeBySuffix(string siffux)
        {
            // Lower-cases first, so DIFF gives Diff; an empty suffix gives Full, and an unknown
            // one such as tmp gives None.
            return siffux.ToLower() switch
            {
                DiffBackupSuffix => SqlBackupType.Diff,
                LogTranBackupSuffix => SqlBackupType.LogTran,
                LogTranCopyBackupSuffix => SqlBackupType.LogTranCopy,
                FullCopyBackupSuffix => SqlBackupType.FullCopy,
                IncBackupSuffix => SqlBackupType.Incremental,
                _ => string.IsNullOrEmpty(siffux) ? SqlBackupType.Full : SqlBackupType.None,
            };
        }
    }
}
