/*
 * Reads the MySQL server's binary-log settings and walks the binary-log index file that lists the
 * log files. GetBinLogData queries four global variables and packs them into a BinLogInfo.
 * ValidateBinLog then checks that BinLogInfo's log_bin and binlog_format values against expected
 * enum members. The BinLogInfo also carries the index-file path and base name, which
 * EnumerateBinLogs uses to yield a BinLogRecord per listed log between a start and an end entry.
 * GetLastBinLogName and GetBinLogNumber pick out the last index entry and its numeric suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Net.Tortevik.DorneDex.Tools.Task;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.Business;
using DorneDex.Data.Common.Meta;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Operations
{
    internal static class BinLogData
    {
        /// <summary>
        /// GetBinLogData maps the server's log_bin text onto these members through the StringValue
        /// attributes, ignoring case. Any text without a match, and a missing variable, become
        /// Unknown.
        /// </summary>
        internal enum LogBin : byte
        {
            [StringValue("ON")]
            On = 2,

            [StringValue("OFF")]
            Off = 1,

            Unknown = 0
        }

        /// <summary>
        /// Parsed the same way as LogBin: binlog_format text that matches no StringValue, or a
        /// missing variable, gives Unknown.
        /// </summary>
        internal enum BinLogFormat : byte
        {
            [StringValue("ROW")]
            Row = 2,

            [StringValue("STATEMENT")]
            Statement = 1,

            [StringValue("MIXED")]
            Mixed = 3,

            Unknown = 0
        }

        /// <summary>
        /// Plain string forms of the StringValue texts above.
        /// </summary>
        internal const string BinLogFormatStatement = "STATEMENT";

        internal const string BinLogFormatRow = "ROW";

        internal const string BinLogFormatMixed = "MIXED";

        internal const string LogBinValueOff = "OFF";

        internal const string LogBinValueOn = "ON";

        private const string LogBinVarName = "log_bin";

        private const string BinLogFormatVarName = "binlog_format";

        /// <summary>
        /// Resolved through LogManager on every access rather than cached in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null for a null or empty path, and also when the file holds only blank lines.
        /// Otherwise it returns the last non-blank line, trimmed. A path to a missing file throws
        /// DorneDexException 11013 instead of returning null.
        /// </summary>
        internal static string GetLastBinLogName(string pathToIndexFile)
        {
            return string.IsNullOrEmpty(pathToIndexFile)
                ? null
                : TaskTools.TryWithSystemImpersonalization(
                    () =>
                    {
                        if (!File.Exists(pathToIndexFile))
                            throw new DorneDexException(
                                new ExceptionInfo("DBMS-MYSQL", 11013, 1),
                                string.Format(Strings.Sql_MySQLBinLogFileNotfoundError1, pathToIndexFile));
                        string result = null;
                        // FileShare.ReadWrite lets the index be read while another process still
                        // has it open for writing.
                        using (var fileStream = File.Open(pathToIndexFile, FileMode.Open, FileAccess.Read,
                                   FileShare.ReadWrite))
                        using (var streamReader = new StreamReader(fileStream))
                        {
                            // Every line is read and only the last non-blank one is kept, e.g.
                            // "binlog.000001", "", " binlog.000002 " gives "binlog.000002".
                            while (!streamReader.EndOfStream)
                            {
                                var line = streamReader.ReadLine();
                                if (!string.IsNullOrWhiteSpace(line))
                                    result = line.Trim();
                            }
                        }

                        return result;
                    },
                    typeof(UnauthorizedAccessException));
        }

        /// <summary>
        /// Builds each path from BaseName plus the text after the entry's last dot. For example,
        /// with BaseName "/data/binlog", the entry "./binlog.000003" becomes "/data/binlog.000003".
        /// The sequence is lazy, so the index file is opened only when enumeration starts.
        /// </summary>
        internal static IEnumerable<BinLogRecord> EnumerateBinLogs(
            this BinLogInfo binLog,
            string startIndex,
            string endIndex)
        {
            return EnumerateBinLogs(binLog.Index, startIndex, endIndex)
                .Select(x => new BinLogRecord(x, binLog.BaseName + "." + x.Split('.').Last()));
        }

        /// <summary>
        /// Yields trimmed, non-blank index lines from the line equal to startIndex (inclusive) up
        /// to the line equal to endIndex (exclusive). A null startIndex starts at the first line
        /// and a null endIndex runs to the end of the file. Matches are exact, case-sensitive
        /// comparisons.
        /// </summary>
        private static IEnumerable<string> EnumerateBinLogs(
            string pathToIndexFile,
            string startIndex,
            string endIndex)
        {
            Log.Debug("{0}. Begin. PathToIndexFile: \"{1}\"; StartIndex: \"{2}\"; EndIndex: \"{3}\".",
                nameof(EnumerateBinLogs), pathToIndexFile, startIndex, endIndex);
            // Once set to true this flag stays true, so every line after the start entry is
            // yielded.
            var startIndexHasCome = startIndex == null;

            // Only the File.Open call goes through TryWithSystemImpersonalization; the reads below
            // run outside that delegate. The file stays open until enumeration finishes or the
            // enumerator is disposed.
            using (var fileStream = TaskTools.TryWithSystemImpersonalization(
                       () => File.Open(pathToIndexFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            using (var streamReader = new StreamReader(fileStream))
            {
                while (!streamReader.EndOfStream)
                {
                    var line = streamReader.ReadLine();
                    Log.Debug("{0}. Get line: {1}", nameof(EnumerateBinLogs), line);
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    line = line.Trim();
                    // The end check runs before the start check, so an endIndex equal to
                    // startIndex yields nothing. Likewise, an end entry that comes before the
                    // start entry stops enumeration before anything is yielded.
                    if (endIndex != null && line == endIndex)
                    {
                        Log.Debug("{0}. This is the end line. Break.", nameof(EnumerateBinLogs));
                        yield break;
                    }

                    // Example: for the lines a, b, c, d with start "b" and end "d", a is skipped,
                    // b and c are yielded and d stops the loop. A start value that never appears
                    // yields nothing.
                    if (!startIndexHasCome)
                        startIndexHasCome = line == startIndex;

                    if (!startIndexHasCome)
                    {
                        Log.Debug("{0}. Not start line. Skip: {1}", nameof(EnumerateBinLogs), line);
                        continue;
                    }

                    Log.Debug("{0}. Return the line: {1}", nameof(EnumerateBinLogs), line);
                    yield return line;
                }

                Log.Debug("{0}. Return.", nameof(EnumerateBinLogs));
            }
        }

        internal static BinLogInfo GetBinLogData(
            MySqlConnectionInfo connection,
            CancellationToken cancellationToken)
        {
            // All four variable names are constants, so the query text is fixed. The server
            // returns one name/value row per variable it knows.
            var query = string.Format(
                "show global variables where Variable_name in "
                + "('{0}', '{1}', '{2}', '{3}');",
                BinLogFormatVarName,
                LogBinVarName,
                "log_bin_basename",
                "log_bin_index");
            (string, string)[] variablesWithValues;
            // The connection is closed before parsing, because the rows have already been
            // collected into an array.
            using (var prinoraConnection = connection.OpenMySqlConnection("mysql", false))
            { 
                variablesWithValues = prinoraConnection.MySqlCliConnectionHandler
                    .ExecuteQuery<string, string>(query, cancellationToken);
            }

            // A missing log_bin row leaves FirstOrDefault null, which is replaced with Unknown and
            // a null raw value. binlog_format gets the same fallback through ??, so the BinLogInfo
            // constructor never sees null.
            var logBin = variablesWithValues
                .Where(x => LogBinVarName.Equals(x.Item1, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => new VarData<LogBin>(
                    x.Item2.GetEnumValue<LogBin>(StringComparison.InvariantCultureIgnoreCase, LogBin.Unknown),
                    x.Item2))
                .FirstOrDefault();
            if (logBin == null)
                logBin = new VarData<LogBin>(LogBin.Unknown, null);
            var binLogFormat = variablesWithValues
                .Where(x => BinLogFormatVarName.Equals(x.Item1, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => new VarData<BinLogFormat>(
                    x.Item2.GetEnumValue<BinLogFormat>(StringComparison.InvariantCultureIgnoreCase,
                        BinLogFormat.Unknown),
                    x.Item2))
                .FirstOrDefault() ?? new VarData<BinLogFormat>(BinLogFormat.Unknown, null);

            // The base name and the index path stay null when the server does not return these
            // variables.
            var binLogName = variablesWithValues
                .Where(x => "log_bin_basename".Equals(x.Item1, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Item2)
                .FirstOrDefault();

            var binLogIndex = variablesWithValues
                .Where(x => "log_bin_index".Equals(x.Item1, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Item2)
                .FirstOrDefault();
            return new BinLogInfo(logBin, binLogFormat, binLogName, binLogIndex);
        }

        /// <summary>
        /// Returns -1 for a null or empty name; otherwise it parses the text after the last dot,
        /// e.g. "binlog.000042" gives 42. A name whose last part is not an integer, such as
        /// "binlog" with no dot, makes int.Parse throw.
        /// </summary>
        internal static int GetBinLogNumber(string binLogName)
        {
            return string.IsNullOrEmpty(binLogName)
                ? -1
                : int.Parse(binLogName.Split('.').Last(), System.Globalization.NumberStyles.Integer);
        }

        /// <summary>
        /// log_bin is checked first, and binlog_format is compared only when log_bin matches, so at
        /// most one error is produced. The method returns true exactly when exception is left null.
        /// </summary>
        internal static bool ValidateBinLog(
            this BinLogInfo info,
            LogBin expectedLogBin,
            BinLogFormat expectedBinLogFormat,
            out Exception exception)
        {
            if (info.LogBin.Value != expectedLogBin)
            {
                // This is the raw server text, which is null when the variable was missing.
                var presentValue = info.LogBin.StringValue;
                var expectedValue = expectedLogBin.GetStringValue();
                var exceptionInfo = new ExceptionInfo("DBMS-MYSQL", 11014, 1);
                var exceptionMessage = string.Format(
                    Strings.Job_BinLogIsNotEnabledError3,
                    LogBinVarName,
                    presentValue,
                    expectedValue);
                exception = new DorneDexException(exceptionInfo, exceptionMessage);
            }
            else if (info.BinLogFormat.Value != expectedBinLogFormat)
            {
                var presentValue = info.BinLogFormat.StringValue;
                var expectedValue = expectedBinLogFormat.GetStringValue();
                var exceptionInfo = new ExceptionInfo("DBMS-MYSQL", 11015, 1);
                var exceptionMessage =
                    string.Format(Strings.Job_BinLogFormatInvalidError2, presentValue, expectedValue);
                exception = new DorneDexException(exceptionInfo, exceptionMessage);
            }
            else
                exception = null;

            return exception == null;
        }

        /// <summary>
        /// Keeps the parsed enum value together with the raw text the server sent, so error
        /// messages can show the actual value even when it parsed to Unknown.
        /// </summary>
        internal class VarData<T>
        {
            internal VarData(T value, string stringValue)
            {
                Value = value;
                StringValue = stringValue;
            }

            internal T Value
            {
                get;
            }

            internal string StringValue
            {
                get;
            }
        }

        /// <summary>
        /// LogBin and BinLogFormat are required by the constructor; BaseName and Index may be null.
        /// </summary>
        internal class BinLogInfo
        {
            internal BinLogInfo(VarData<LogBin> logBin, VarData<BinLogFormat> binLogFormat, string baseName, string index)
            {
                LogBin = logBin ?? throw new ArgumentNullException(nameof(logBin));
                BinLogFormat = binLogFormat ?? throw new ArgumentNullException(nameof(binLogFormat));
                BaseName = baseName;
                Index = index;
            }

            internal VarData<BinLogFormat> BinLogFormat
            {
                get;
            }

            internal VarData<LogBin> LogBin
            {
                get;
            }

            internal string BaseName
            {
                get;
            }

            internal string Index
            {
                get;
            }

            /// <summary>
            /// Shows the parsed enum values rather than the raw server text.
            /// </summary>
            public override string ToString()
            {
                return $"{nameof(BinLogFormat)}:{BinLogFormat.Value}; {nameof(LogBin)}:{LogBin.Value};"
                    + $" BaseName:{BaseName}; Index:{Index}";
            }
        }

        /// <summary>
        /// IndexName is the entry exactly as it appears in the index file. PathToFile is built from
        /// BinLogInfo.BaseName plus that entry's numeric suffix.
        /// </summary>
        internal class BinLogRecord
        {
            internal BinLogRecord(string indexName, string pathToFile)
            {
                IndexName = indexName;
                PathToFile = pathToFile;
            }

            internal string IndexName
            {
                get;
            }

            internal string PathToFile
            {
                get;
            }
        }
    }
}
