/*
 * Runs the pg_dump executable as a child process and inspects existing backup files. Dump resolves
 * the executable path and asks PostgreSqlCommandLineFactory for a builder that matches the given
 * version. It then merges the connection's PostgreSQL variables into the process environment and
 * waits for exit, keeping only the newest 16 lines of each output stream for the failure message.
 * GetEncodingByDump reads the client_encoding setting from the head of a plain dump, and
 * GetBackupDumpFormat tells custom, tar and plain files apart by their first five bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Annotations;
using NLog;
using DorneDex.Job.PostgreSql.Business;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Helper.CliArgs;
using DorneDex.Job.PostgreSql.Helper.Ext;
using DorneDex.Job.PostgreSql.Impl;

namespace DorneDex.Job.PostgreSql.Helper
{
    internal static class PgDumpHelper
    {
        #region [Private] properties

        private static NLog.Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }

        #endregion

        #region Methods

        #region Dump

        /// <summary>
        /// Throws InvalidOperationException with the tail of stdout and stderr when the exit code
        /// is non-zero. Cancellation kills the process rather than throwing
        /// OperationCanceledException, so the result then depends on the exit code the killed
        /// process reports.
        /// </summary>
        internal static void Dump(
            PostgreSqlConnectionInfo connectionInfo,
            string dbName,
            PostgreSqlBackupOptions backupOptions,
            [CanBeNull] Version pgDumpversion,
            CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. ConnectionInfo: \"{1}\"; BackupOptions: \"{2}\".", nameof(Dump), connectionInfo, backupOptions);

            string cliPath = PostgreSqlDef.GetPostgreSqlFilePath(connectionInfo, PostgreSqlDef.PgDumpExe);

            // pgDumpversion may be null; the builder chosen here alone decides the pg_dump
            // arguments.
            PostgreSqlCommandLineArgumentBase commandLineArgumentBase = PostgreSqlCommandLineFactory.GetInstance(pgDumpversion);

            string arguments = commandLineArgumentBase.GetArgsForDump(connectionInfo, dbName, backupOptions);

            Log.Debug("{0}. Command: \"{1}\"; Arguments: \"{2}\".", nameof(Dump), cliPath, arguments);

            Encoding encoding = CommandLineHelper.GetCliEncoding();

            var startInfo = new ProcessStartInfo(cliPath, arguments)
                            {
                                UseShellExecute = false,
                                RedirectStandardError = true,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true,
                                StandardErrorEncoding = encoding,
                                StandardOutputEncoding = encoding
                            };

            // The start info begins with the inherited environment, and each PostgreSQL variable
            // either overwrites an entry of the same name or is added. StringDictionary.Add throws
            // on a duplicate key, which is why the check is needed.
            StringDictionary targetEnvironmentVariables = startInfo.EnvironmentVariables;

            Dictionary<string, string> postgreSqlEnvironmentVariables = connectionInfo.GetEnvironmentVariables();

            foreach (KeyValuePair<string, string> postgreSqlEnvironmentVariable in postgreSqlEnvironmentVariables)
            {
                if (targetEnvironmentVariables.ContainsKey(postgreSqlEnvironmentVariable.Key))
                {
                    targetEnvironmentVariables[postgreSqlEnvironmentVariable.Key] = postgreSqlEnvironmentVariable.Value;
                }
                else
                {
                    targetEnvironmentVariables.Add(postgreSqlEnvironmentVariable.Key, postgreSqlEnvironmentVariable.Value);
                }
            }

            using (var process = new Process { StartInfo = startInfo })
            {
                var errorStrings = new List<string>();

                var dataStrings = new List<string>();

                // Both streams share this handler. It logs every line at Trace, ignores null or
                // empty lines (null marks the end of a stream) and trims from the front so the
                // list keeps at most listMaxCount of the newest lines.
                Action<string, List<string>, string, int> dataLinesHandler = (data, list, logName, listMaxCount) =>
                                                                             {
                                                                                 Log.Trace("{0}. {1}: {2}", nameof(Dump), logName, data);

                                                                                 if (!string.IsNullOrEmpty(data))
                                                                                 {
                                                                                     list.Add(data);

                                                                                     if (list.Count > listMaxCount)
                                                                                     {
                                                                                         list.RemoveRange(0, list.Count - listMaxCount);
                                                                                     }
                                                                                 }
                                                                             };

                DataReceivedEventHandler errorReceivedHandler = (o, e) => { dataLinesHandler(e.Data, errorStrings, "ErrorReceived", 16); };

                DataReceivedEventHandler dataReceivedHandler = (o, e) => { dataLinesHandler(e.Data, dataStrings, "DataReceived", 16); };

                process.OutputDataReceived += dataReceivedHandler;

                process.ErrorDataReceived += errorReceivedHandler;

                process.Start();

                // Asynchronous reading of both streams can only begin after Start. Draining them
                // this way keeps a full pipe from blocking the child while WaitForExit waits.
                process.BeginOutputReadLine();

                process.BeginErrorReadLine();

                int exitCode;

                // The registration lives only for the wait, so cancelling the token after the
                // process has exited or been disposed won't try to kill it.
                using (CancellationTokenRegistration _ = cancellationToken.Register(x =>
                                                                                    {
                                                                                        (x as Process)?.Kill();
                                                                                    }, process))
                {
                    // The parameterless WaitForExit also waits for the redirected streams to reach
                    // their end, so both lists are complete before they are joined below.
                    process.WaitForExit();
                }

                exitCode = process.ExitCode;

                Log.Debug("{0}. The command has finished. ExitCode: \"{1}\".", nameof(Dump), exitCode);

                if (exitCode != 0)
                {
                    string outputLog = string.Join(Environment.NewLine, dataStrings);

                    Log.Debug("{0}. OutputLog: \"{1}\"", nameof(Dump), outputLog);

                    string errorLog = string.Join(Environment.NewLine, errorStrings);

                    Log.Debug("{0}. ErrorLog: \"{1}\"", nameof(Dump), errorLog);

                    // Output lines come first when there are any, followed by the error lines.
                    string errorMessage = string.IsNullOrEmpty(outputLog) ? errorLog : outputLog + Environment.NewLine + errorLog;

                    throw new InvalidOperationException(string.Format("{0} process has finished with \"{1}\" code. The error message: \"{2}\".", cliPath, exitCode, errorMessage));
                }
            }

            Log.Debug("{0}. Return.", nameof(Dump));
        }

        #endregion

        #region GetBackupDumpFormat

        /// <summary>
        /// Returns null when the SET client_encoding statement isn't within the first 10,240 bytes.
        /// </summary>
        internal static string GetEncodingByDump(FileInfo backupFile)
        {
            Log.Debug("{0}. Begin. BackupFile: \"{1}\".", nameof(GetEncodingByDump), backupFile.FullName);

            string fileEncoding = null;

            // A 3,000-byte file gives a 3,000-byte buffer, while a 50,000-byte file is read only
            // up to 10,240 bytes.
            long length = backupFile.Length > 10240 ? 10240 : backupFile.Length;

            Byte[] data = new byte[length];

            using (FileStream fs = backupFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Read(data, 0, (int)length);
            }

            // UTF-8 is used only to search ASCII text, so a multibyte character cut at the
            // boundary just decodes to a replacement character.
            string dataString = Encoding.UTF8.GetString(data);

            // Because . excludes newlines, the greedy .* stops at the last "';" on that line. For
            // example, SET client_encoding = 'UTF8'; yields UTF8.
            Match match = Regex.Match(dataString, "SET client_encoding = '(?'encoding'.*)';");

            if (match.Success)
            {
                Group fileEncodingGroup = match.Groups["encoding"];

                if (fileEncodingGroup.Success)
                {
                    fileEncoding = fileEncodingGroup.Value;
                }
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetEncodingByDump), fileEncoding);


            return fileEncoding;
        }

        /// <summary>
        /// Files are not validated: anything that matches neither signature counts as plain.
        /// </summary>
        internal static PgDumpFileFormat GetBackupDumpFormat(FileInfo backupFile)
        {
            Log.Debug("{0}. Begin. BackupFile: \"{1}\".", nameof(GetBackupDumpFormat), backupFile.FullName);

            PgDumpFileFormat pgDumpFileFormat;

            // If the file is shorter than five bytes, the unread bytes stay zero, so the string
            // matches neither signature and the file is treated as plain.
            Byte[] data = new byte[5];

            using (FileStream fs = backupFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Read(data, 0, data.Length);
            }

            string dataString = Encoding.UTF8.GetString(data);

            // The custom format begins with PGDMP; the comparison ignores case.
            if (dataString.Equals("PGDMP", StringComparison.InvariantCultureIgnoreCase))
            {
                pgDumpFileFormat = PgDumpFileFormat.Custom;
            }
            else if (dataString.Equals("toc.d", StringComparison.InvariantCultureIgnoreCase))
            {
                // A tar archive opens with the name of its first entry, so a file whose first
                // entry name begins with toc.d is treated as tar.
                pgDumpFileFormat = PgDumpFileFormat.Tar;
            }
            else
            {
                pgDumpFileFormat = PgDumpFileFormat.Plain;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetBackupDumpFormat), pgDumpFileFormat);

            return pgDumpFileFormat;
        }

        #endregion

        #endregion
    }
}
