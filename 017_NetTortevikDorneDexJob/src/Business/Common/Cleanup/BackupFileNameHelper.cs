/*
 * Turns a backup file name into its parts: object name, extension, backup type and a UTC time
 * taken from the date and optional time in the name. The constructor turns the given patterns into
 * regular expressions once, through JobHelper. GetBackupFileInfo tries them in order, ignoring
 * case, and keeps the first one that both matches and parses. Named groups drive the parse: fn,
 * ext, objname, year, month and day must match, suffix picks the backup type, and hour with minute
 * adds a time of day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup
{
    public class BackupFileNameHelper
    {
        /// <summary>
        /// Result of one successful parse. BackupAt is in UTC, and ContainsTimeInfo tells whether
        /// hour and minute came from the name or midnight was assumed.
        /// </summary>
        public class BackupFileInfo
        {
            public DateTime BackupAt { get; set; }

            public SqlBackupType SqlBackupType { get; set; }

            public string ObjectName { get; set; }

            public bool ContainsTimeInfo { get; set; }

            public string FileName { get; set; }

            public string FileNameWithoutExtension { get; set; }

            public string Extension { get; set; }
        }

        private readonly IEnumerable<string> _fileNamePatterns;

        public BackupFileNameHelper(IEnumerable<string> fileExtentsionPatterns)
        {
            // ToArray fixes the pattern list once, so the JobHelper sequence is not enumerated
            // again on every parse.
            _fileNamePatterns = JobHelper
                .EnumBackupFileNamePatterns(fileExtentsionPatterns)
                .ToArray();
        }

        public bool IsBackupFileNameValid(string fileName)
        {
            // The empty check comes first because GetBackupFileInfo throws on null. A name that
            // matches no pattern, or only patterns it cannot parse, gives false.
            return !string.IsNullOrEmpty(fileName) && GetBackupFileInfo(fileName) != null;
        }

        /// <summary>
        /// Reports a group only when it took part in the match; otherwise value is null and the
        /// caller uses its default.
        /// </summary>
        private static bool TryGetGroupValue(Match match, string groupName, out string value) {
            var group = match.Groups[groupName];
            var result = group.Success && group.Name == groupName;
            if (result)
            {
                value = group.Value;
                return result;
            }

            value = null;
            return result;
        }

        /// <summary>
        /// An exception thrown here is caught in GetBackupFileInfo, which then moves on to the next
        /// pattern.
        /// </summary>
        private static string GetRequiredGroupValue(Match match, string groupName) {
            var group = match.Groups[groupName];

            if (!group.Success && group.Name == groupName)
                throw new Exception("The Regex pattern does not contain the required group \"" + groupName + "\".");

            return group.Value;
        }

        public BackupFileInfo GetBackupFileInfo(string backupFileName)
        {
            Log.Debug(
                "{0}. Begin. BackupFileName: \"{1}\".",
                nameof(GetBackupFileInfo)
                , backupFileName);

            if (backupFileName == null)
                throw new ArgumentNullException(nameof(backupFileName));
            BackupFileInfo result = null;

            foreach (var pattern in _fileNamePatterns)
            {
                var m = Regex.Match(backupFileName, pattern, RegexOptions.IgnoreCase);

                if (m.Success)
                {
                    try
                    {
                        result = new BackupFileInfo
                        {
                            FileName = backupFileName,
                            FileNameWithoutExtension = GetRequiredGroupValue(m, "fn"),
                            Extension = GetRequiredGroupValue(m, "ext"),
                            ObjectName = GetRequiredGroupValue(m, "objname"),
                            ContainsTimeInfo = false,
                            SqlBackupType = TryGetGroupValue(m, "suffix", out var suffix) ? JobHelper.GetBackupTypeBySuffix(suffix) : SqlBackupType.Full
                        };
                        // A non-numeric capture or an impossible date part, such as month 13,
                        // makes int.Parse or the DateTime constructor throw, and the catch below
                        // drops this pattern's result.
                        var year = int.Parse(GetRequiredGroupValue(m, "year"));
                        var month = int.Parse(GetRequiredGroupValue(m, "month"));
                        var day = int.Parse(GetRequiredGroupValue(m, "day"));
                        var hour = 0;
                        var minute = 0;
                        // Hour and minute must both match. With hour alone, the time stays 00:00
                        // and ContainsTimeInfo stays false.
                        if (TryGetGroupValue(m, "hour", out var strHour) && TryGetGroupValue(m, "minute", out var strMinute))
                        {
                            hour = int.Parse(strHour);
                            minute = int.Parse(strMinute);
                            result.ContainsTimeInfo = true;
                        }
                        // The parts are read as local time and converted to UTC, so the stored
                        // value moves by the machine's offset.
                        result.BackupAt = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Local).ToUniversalTime();
                        break;
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(
                            ex,
                            "{0}. Failed to parse file name \"{1}\" with pattern \"{2}\".",
                            nameof(GetBackupFileInfo),
                            backupFileName,
                            pattern);
                        // Clearing result without breaking lets the next pattern try the same
                        // name.
                        result = null;
                    }
                }
            }

            Log.Debug(
                "{0}. Return: \"{1}\".",
                nameof(GetBackupFileInfo),
                result);

            return result;
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
