/*
 * Runs the mysqldump tool as a child process to back up one MySQL database to a file, and reads
 * facts back out of finished dump files. Backup builds the argument string with
 * GetCommandLineArguments, which merges built-in defaults with the user's extra parameters so that
 * a flag the user already gave suppresses the matching default. DoBackup then runs the tool and
 * waits for it. When a header comment or an IF NOT EXISTS rewrite is wanted, the tool writes a
 * ".tmp" file that EditBackupFile copies line by line into the final name. GetDatabaseSchemaHash
 * dumps only the schema, strips AUTO_INCREMENT counters and caches a SHA-512 per database on the
 * connection info, while ExtractStartBinlogFileName and GetDatabaseName scan the head of a dump.
 */
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.Business;
using Tortevik.NET.DorneDex.Job.MySql.Def;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using ExportOptions = Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;
using Tortevik.SqlServerMeta.ServerFeature;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers
{
    /// <summary>
    /// Stateless apart from the six lazily built regex fields below; every method logs through the
    /// class logger, and the only per-connection state it touches is the hash cache held by the
    /// caller's MySqlConnectionInfo.
    /// </summary>
    internal static class DumpHelper
    {
        #region Fields

        #region Parameter names

        /// <summary>
        /// Built on first use by EnumerateUseDatabaseRegex and then reused; the three fields cover
        /// a database name quoted with single quotes, double quotes and backticks.
        /// </summary>
        private static Regex _useDatabaseRegex1;
        private static Regex _useDatabaseRegex2;
        private static Regex _useDatabaseRegex3;
        /// <summary>
        /// Built on first use by EnumerateDumpingRoutinesRegex, with the same three quoting styles
        /// as the USE patterns above.
        /// </summary>
        private static Regex _dumpingRoutinesRegex1;
        private static Regex _dumpingRoutinesRegex2;
        private static Regex _dumpingRoutinesRegex3;

        /// <summary>
        /// The two names are alternatives for the same setting; GetCommandLineArguments picks one
        /// by tool version and engine, and treats either in the extra parameters as already set.
        /// </summary>
        private const string SourceDataParamName = "--source-data";
        private const string MasterDataParamName = "--master-data";
        private const string UserParamName = "--user";
        private const string PasswordParamName = "--password";
        private const string ResultFileParamName = "--result-file";
        private const string ReplaceParamName = "--replace";
        private const string CommentsParamName = "--comments";
        private const string SkipCommentsParamName = "--skip-comments";
        private const string SkipDumpDateParamName = "--skip-dump-date";
        private const string SingleTransactionParamName = "--single-transaction";
        private const string DisableKeysParamName = "--disable-keys";
        private const string SkipDisableKeysParamName = "--skip-disable-keys";
        private const string CompatibleParamName = "--compatible";
        private const string AddDropDatabaseParamName = "--add-drop-database";
        private const string SkipAddDropDatabaseParamName = "--skip-add-drop-database";
        private const string NoCreateInfoParamName = "--no-create-info";
        private const string NoTableSpacesParamName = "--no-tablespaces";
        private const string AddDropTableParamName = "--add-drop-table";
        private const string SkipAddDropTableParamName = "--skip-add-drop-table";
        private const string QuoteNamesParamName = "--quote-names";
        private const string SkipQuoteNamesParamName = "--skip-quote-names";
        private const string RoutinesParamName = "--routines";
        private const string NoCreateDbParamName = "--no-create-db";
        private const string NoDataParamName = "--no-data";
        private const string CompleteInsertParamName = "--complete-insert";
        private const string ExtendedInsertParamName = "--extended-insert";
        private const string SkipExtendedInsertParamName = "--skip-extended-insert";
        /// <summary>
        /// This short form is tested together with the two long extended-insert forms, so any of
        /// the three in the extra parameters blocks the default.
        /// </summary>
        private const string SkipExtendedInsertShortParamName = "-e";
        /// <summary>
        /// Tested only in its name=value form through ParamEqExists, since the value is always
        /// appended with an equals sign.
        /// </summary>
        private const string MaxAllowedPacketParamName = "--max_allowed_packet";
        private const string InsertIgnoreParamName = "--insert-ignore";
        private const string HexBlobParamName = "--hex-blob";
        private const string LockTablesParamName = "--lock-tables";
        private const string DefaultCharacterSetParamName = "--default-character-set";
        private const string ColumnStatisticsParamName = "--column-statistics";
        private const string ForceParamName = "--force";
        private const string ForceShortParamName = "-f";
        private const string SkipAddLocksParamName = "--skip-add-locks";
        private const string SkipLockTables = "--skip-lock-tables";
        private const string CreateOptionsParamName = "--create-options";
        private const string QuickParamName = "--quick";
        private const string QuickShortParamName = "-q";
        private const string SetCharsetParamName = "--set-charset";
        private const string EventsParamName = "--events";
        private const string TriggersParamName = "--triggers";
        private const string CompactParamName = "--compact";
        private const string SkipTzUtc = "--skip-tz-utc";
        private const string FlushLogsParamName = "--flush-logs";
        /// <summary>
        /// Tested with the long --events form, so either spelling in the extra parameters blocks
        /// the default.
        /// </summary>
        private const string EventsShortParamName = "-E";

        #endregion Parameter names

        #endregion Fields

        #region Methods

        /// <summary>
        /// Produces the final dump file and returns its path, which is outputFileName whether or
        /// not editing ran. When editing is needed the tool writes to outputFileName + ".tmp" (for
        /// "db.sql" that is "db.sql.tmp"), the edited copy goes to "db.sql" and the temporary file
        /// is then deleted. Exceptions from DoBackup propagate unchanged, and the cancellation
        /// token is only observed during the dump, not during the edit.
        /// </summary>
        internal static string Backup(string pathToDumpExe,
            MySqlConnectionInfo connectionInfo,
            string dbName,
            string outputFileName,
            MySqlBackupOptions mySqlBackupOptions,
            bool flushLogs,
            MySqlEngine mySqlEngine,
            CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. PathToDumpExe: \"{1}\"; DbName: \"{2}\"; OutputFileName: \"{3}\"; FlushLogs: \"{4}\"; Environment.UserName: \"{5}\"; Environment.UserDomainName: \"{6}\".",
                nameof(Backup), pathToDumpExe, dbName, outputFileName, flushLogs, Environment.UserName, Environment.UserDomainName);

            bool needToEditBackupFile = mySqlBackupOptions.NeedToEditBackupFile();
            // Writing to a sibling temporary file keeps the tool's raw output apart from the
            // edited result, which must end under the requested name.
            var sqlDumpFile = needToEditBackupFile ? outputFileName + ".tmp" : outputFileName;

            Log.Debug("{0}. Doing backup... NeedToEditBackupFile: \"{1}\"; SqlDumpFile: \"{2}\".", nameof(Backup), needToEditBackupFile, sqlDumpFile);
            DoBackup(pathToDumpExe, connectionInfo, dbName, sqlDumpFile, mySqlBackupOptions, flushLogs, mySqlEngine, cancellationToken);

            // Without edits the tool's own output file is the result and no copy is made.
            var result = needToEditBackupFile ? EditBackupFileImpl(sqlDumpFile, outputFileName, mySqlBackupOptions, Log) : sqlDumpFile;

            Log.Debug("{0}. Return: \"{1}\".", nameof(Backup), result);
            return result;

            // Copies with edits, then deletes the temporary dump, retrying on IOException (as
            // raised for a file still open elsewhere) every 100 ms; once more than 15 seconds have
            // passed the last IOException is rethrown, and exceptions of other types from
            // File.Delete are not caught here.
            string EditBackupFileImpl(string sqlDumpFile, string by, MySqlBackupOptions @do, Logger log)
            {
                log.Debug("{0}. Begin. SqlDumpFile: \"{1}\"; OutputFileName: \"{2}\".", nameof(EditBackupFileImpl), sqlDumpFile, by);
                
                // EditBackupFile itself waits up to 15 seconds to open the source, so the whole
                // step can take up to about 30 seconds of retries.
                EditBackupFile(sqlDumpFile, by, @do);

                var timeout = TimeSpan.FromSeconds(15);
                var pause = TimeSpan.FromMilliseconds(100);
                
                var fileTimer = Stopwatch.StartNew();
                while (true)
                {
                    log.Debug("{0}. Delete the temporary backup file... File: \"{1}\".", nameof(EditBackupFileImpl), sqlDumpFile);
                    try
                    {
                        File.Delete(sqlDumpFile);
                    }
                    catch (IOException ex)
                    {
                        // A bare throw keeps the original IOException and its stack trace for the
                        // caller.
                        if (fileTimer.Elapsed > timeout)
                            throw;

                        log.Warn(ex, "{0}. Failed to delete the temporary backup file: \"{1}\". Pause: \"{2}\". Elapsed: \"{3}\".",
                            nameof(EditBackupFileImpl), sqlDumpFile, pause, fileTimer.Elapsed);

                        Thread.Sleep(100);
                        continue;
                    }
                    
                    break;
                }

                log.Debug("{0}. Return: \"{1}\".", nameof(EditBackupFileImpl), @by);
                return @by;
            }
        }
        
        /// <summary>
        /// True when either of the two edits EditBackupFile can make applies: the IF NOT EXISTS
        /// rewrite or a non-empty header comment; with both off the tool's output is already the
        /// final file.
        /// </summary>
        private static bool NeedToEditBackupFile(this MySqlBackupOptions mySqlBackupOptions)
        {
            return mySqlBackupOptions.SqlIfNotExists || !string.IsNullOrEmpty(mySqlBackupOptions.SQLHeaderComment);
        }
        
        /// <summary>
        /// Returns a SHA-512 of a schema-only dump with AUTO_INCREMENT counters removed, so two
        /// databases with the same structure but different counters hash alike, or null when the
        /// database does not exist. A computed hash is stored in connectionInfo.DatabaseHashItems
        /// under dbName and reused on later calls with the same connection info, so later schema
        /// changes are not seen through it; a null result is not stored, so a missing database is
        /// checked again on each call.
        /// </summary>
        internal static string GetDatabaseSchemaHash(MySqlConnectionInfo connectionInfo, bool usePasswordInEnv, string dbName, string tempFileName, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. UsePasswordInEnv: \"{1}\"; DbName: \"{2}\"; TempFileName: \"{3}\".", nameof(GetDatabaseSchemaHash), usePasswordInEnv, dbName, tempFileName);

            string result;
            // A cache hit skips the existence query and the dump entirely.
            if (connectionInfo.DatabaseHashItems.TryGetValue(dbName, out result))
            {
                Log.Debug("{0}. Get hash value from the local cache. DbName: \"{1}\".", nameof(GetDatabaseSchemaHash), dbName);
            }
            else
            {
                Log.Debug("{0}. Caclulate hash value. DbName: \"{1}\".", nameof(GetDatabaseSchemaHash), dbName);

                bool databaseExists;
                using (PrinoraMySqlConnection connection = connectionInfo.OpenMySqlConnection("mysql", false))
                {
                    // Doubles backslashes and single quotes so the name can sit inside the quoted
                    // literal of SHOW DATABASES LIKE; for example O'Brien becomes O''Brien, and a
                    // null name becomes an empty pattern.
                    string escapedDbName = (dbName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
                    // Any returned row is taken to mean the database exists; the connection is
                    // closed before the dump starts.
                    databaseExists = connection.MySqlCliConnectionHandler.ExecuteQuery<string>("show databases like '" + escapedDbName + "';", cancellationToken).Any();
                }

                if (databaseExists)
                {
                    // The tool writes to tempFileName through --result-file, so its folder has to
                    // exist before the process starts.
                    string tempDir = Path.GetDirectoryName(tempFileName);
                    if (!Directory.Exists(tempDir))
                    {
                        Directory.CreateDirectory(tempDir);
                    }

                    // Passes true as noCreateDb and tempFileName as the result file; the password
                    // goes by environment variable or by argument as usePasswordInEnv says.
                    StringBuilder commandLineBuilder = new StringBuilder(
                            GetCommandLineConnectionArguments(connectionInfo, dbName, true, tempFileName, usePasswordInEnv, connectionInfo.Timeout));

                    // A fixed flag set gives comparable schema text: no table data, with routines,
                    // triggers and events included, and comments, dump date, lock statements and
                    // drop-table lines left out, in compact form without tablespaces; --force
                    // keeps the tool running past errors.
                    commandLineBuilder.AppendFormat(" {0}", NoDataParamName)
                        .AppendFormat(" {0}", QuickParamName)
                        .AppendFormat(" {0}", RoutinesParamName)
                        .AppendFormat(" {0}", SkipAddDropTableParamName)
                        .AppendFormat(" {0}", SkipCommentsParamName)
                        .AppendFormat(" {0}", SkipDumpDateParamName)
                        .AppendFormat(" {0}", TriggersParamName)
                        .AppendFormat(" {0}", EventsParamName)
                        .AppendFormat(" {0}", CompactParamName)
                        .AppendFormat(" {0}", ForceParamName)
                        .AppendFormat(" {0}", NoTableSpacesParamName)
                        .AppendFormat(" {0}", SkipAddLocksParamName)
                        .AppendFormat(" {0}", SkipTzUtc);
                        

                    string pathToDumpExe = MySqlDef.GetMySqlToolsPath(connectionInfo, "mysqldump.exe");
                    // Stays null until DoBackup returns, so the cleanup below only deletes a dump
                    // this call produced; on failure DoBackup deletes its own partial output.
                    string tempDumpPath = null;
                    string destinationFilePath = tempFileName + ".tmp";
                    try
                    {
                        // Uses the overload taking a ready argument string, so none of the backup
                        // options' defaults or extra parameters apply here; it returns
                        // tempFileName.
                        tempDumpPath = DoBackup(pathToDumpExe, connectionInfo, dbName, tempFileName, commandLineBuilder.ToString(), usePasswordInEnv, cancellationToken);

                        // Removes the counter with its value, for example "ENGINE=InnoDB
                        // AUTO_INCREMENT=42 DEFAULT" becomes "ENGINE=InnoDB  DEFAULT"; the counter
                        // grows with inserts and would otherwise change the hash without any
                        // schema change.
                        var regex = new Regex("AUTO_INCREMENT=[0-9]*", RegexOptions.IgnoreCase);
                        using (StreamReader sourceFileReader = File.OpenText(tempDumpPath))
                        using (FileStream destinationFile = File.Open(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        using (var streamWriter = new StreamWriter(destinationFile))
                        {
                            string line;
                            while ((line = sourceFileReader.ReadLine()) != null)
                            {
                                string newLine = regex.Replace(line, String.Empty);
                                // WriteLine ends each line with Environment.NewLine, so the hashed
                                // text uses the platform's line ending regardless of what the tool
                                // wrote.
                                streamWriter.WriteLine(newLine);
                            }
                        }

                        // The hash is taken from the edited copy, after the writer above is
                        // disposed and its buffer flushed.
                        result = global::Net.Tortevik.DorneDex.Tools.Files.FileUtil.GetFileSHA512(destinationFilePath);
                        connectionInfo.DatabaseHashItems[dbName] = result;
                    }
                    finally
                    {
                        // Both temporary files are removed whether hashing succeeded or not;
                        // delete failures are only logged so they never replace the original
                        // exception or the computed result.
                        try
                        {
                            if (tempDumpPath != null && File.Exists(tempDumpPath))
                            {
                                File.Delete(tempDumpPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "{0}. Failed to delete temporary dump file. File: \"{1}\".", nameof(GetDatabaseSchemaHash), tempDumpPath);
                        }

                        try
                        {
                            if (File.Exists(destinationFilePath))
                            {
                                File.Delete(destinationFilePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "{0}. Failed to delete temporary dump file. File: \"{1}\".", nameof(GetDatabaseSchemaHash), destinationFilePath);
                        }
                    }
                }
                else
                {
                    Log.Debug("{0}. The database does not exist. Database: \"{1}\".", nameof(GetDatabaseSchemaHash), dbName);
                    result = null;
                }
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetDatabaseSchemaHash), result);
            return result;
        }

        /// <summary>
        /// Reads the file version resource first; when its text does not parse as a Version (absent
        /// or empty), runs the tool with --version and parses that output instead. The result can
        /// be null when neither source yields a version, which GetCommandLineArguments treats as a
        /// new enough tool.
        /// </summary>
        internal static Version GetMySqlDumpVersion(string pathToDumpExe)
        {
            Log.Debug("{0}. Begin. PathToDumpExe: \"{1}\".", nameof(GetMySqlDumpVersion), pathToDumpExe);

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(pathToDumpExe);

            Version result;
            if (!Version.TryParse(versionInfo.FileVersion, out result))
            {
                // A tool without version resources (as on Linux) says its version itself.
                result = ParseMySqlDumpVersion(RunForVersion(pathToDumpExe));
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetMySqlDumpVersion), result);
            return result;
        }

        /// <summary>
        /// The version in mysqldump's --version line: the server release after "Distrib" when it
        /// names one ("mysqldump  Ver 10.19 Distrib 10.11.6-MariaDB, ..." gives 10.11.6), else the one
        /// after "Ver" ("mysqldump  Ver 8.0.36 for Linux" gives 8.0.36); null when there is none.
        /// </summary>
        internal static Version ParseMySqlDumpVersion(string versionLine)
        {
            var match = Regex.Match(versionLine ?? string.Empty, @"Distrib\s+(\d+\.\d+(\.\d+)?)");
            if (!match.Success)
            {
                match = Regex.Match(versionLine ?? string.Empty, @"Ver\s+(\d+\.\d+(\.\d+)?)");
            }

            // Group 1 is the whole dotted number, which always parses since the pattern allows
            // only digits and dots.
            return match.Success ? new Version(match.Groups[1].Value) : null;
        }

        /// <summary>
        /// Returns the standard output of the tool run with --version, or null when starting or
        /// reading it throws; there is no timeout, so it waits until the tool exits.
        /// </summary>
        private static string RunForVersion(string pathToDumpExe)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(pathToDumpExe, "--version")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }))
                {
                    // Reading to the end before waiting lets the child finish writing instead of
                    // blocking on a full output pipe.
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "{0}. Failed to run the tool. Path: \"{1}\".", nameof(RunForVersion), pathToDumpExe);
                return null;
            }
        }

        /// <summary>
        /// Builds the arguments from the backup options and delegates to the core overload;
        /// PasswordInEnv from the options decides whether the password goes into the environment.
        /// </summary>
        private static string DoBackup(string pathToDumpExe,
            MySqlConnectionInfo connectionInfo,
            string dbName,
            string outputFileName,
            MySqlBackupOptions mySqlBackupOptions,
            bool flushLogs,
            MySqlEngine mySqlEngine,
            CancellationToken cancellationToken)
        {
            string parameters = GetCommandLineArguments(pathToDumpExe, connectionInfo, dbName, outputFileName, mySqlBackupOptions, flushLogs, mySqlEngine);
            var result = DoBackup(pathToDumpExe, connectionInfo, dbName, outputFileName, parameters, mySqlBackupOptions.PasswordInEnv, cancellationToken);
            return result;
        }

        /// <summary>
        /// Runs the tool with the given argument string and returns outputFileName after it exits
        /// with code 0, holding a connection opened to the mysql database for the whole run.
        /// Cancellation is checked before start and about once a second while the tool runs, and a
        /// tool still running when the wait ends is killed. Any failure, a non-zero exit or a
        /// cancellation included, deletes outputFileName if it exists and rethrows.
        /// </summary>
        private static string DoBackup(string pathToDumpExe,
            MySqlConnectionInfo connectionInfo,
            string dbName,
            string outputFileName,
            string parameters,
            bool usePasswordInEnv,
            CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DumpPath: \"{1}\"; OutputFileName: \"{2}\"; DbName: \"{3}\".",
                nameof(DoBackup), pathToDumpExe, dbName, outputFileName);

            try
            {
                using (connectionInfo.OpenMySqlConnection("mysql", false))
                {
                    // First cancellation check, before any process is started.
                    cancellationToken.ThrowIfCancellationRequested();

                    //
                    // LOG PARAMETERS WITHOUT PASSWORD
                    //
                    if (Log.IsDebugEnabled)
                    {
                        // Every occurrence of the password is masked in the logged copy only; the
                        // real arguments keep it. An empty password is skipped because
                        // String.Replace throws ArgumentException on an empty search string.
                        Log.Debug("{0}. Mysqldump parameters: \"{1}\".", nameof(DoBackup),
                            string.IsNullOrEmpty(connectionInfo.Password) ? parameters : parameters.Replace(connectionInfo.Password, "xxxxxxxxx"));
                    }

                    //
                    // START MAIN PROCESS
                    //
                    var processStartInfo = new ProcessStartInfo(pathToDumpExe)
                    {
                        Arguments = parameters,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        ErrorDialog = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        StandardErrorEncoding = Encoding.UTF8,
                        StandardOutputEncoding = Encoding.UTF8
                    };

                    // The password goes only into the child's environment block, which otherwise
                    // starts as a copy of this process's environment.
                    if (usePasswordInEnv)
                    {
                        Log.Debug("{0}. Define password as environment variable. Variable: \"{1}\".", nameof(DoBackup), "MYSQL_PWD");
                        processStartInfo.EnvironmentVariables.Add("MYSQL_PWD", connectionInfo.Password);
                    }

                    // Filled by the output callbacks while the tool runs and read only after the
                    // wait and the read cancellation below.
                    var errorStrings = new List<string>();
                    var outputStrings = new List<string>();

                    using (Process process = new Process { StartInfo = processStartInfo })
                    {
                        // A null Data value marks the end of the stream and is not stored.
                        DataReceivedEventHandler errorDataReceived = (sender, args) =>
                        {
                            var data = args.Data;
                            if (data != null)
                            {
                                Log.Debug("{0}. ErrorDataReceived. Data: \"{1}\".", nameof(DoBackup), data);
                                errorStrings.Add(data);
                            }
                        };

                        DataReceivedEventHandler outputDataReceived = (sender, args) =>
                        {
                            var data = args.Data;
                            if (data != null)
                            {
                                Log.Debug("{0}. OutputDataReceived. Data: \"{1}\".", nameof(DoBackup), data);
                                outputStrings.Add(data);
                            }
                        };

                        // Handlers are attached before Start so no early line is missed, and they
                        // are detached in the outer finally.
                        process.ErrorDataReceived += errorDataReceived;
                        process.OutputDataReceived += outputDataReceived;

                        try
                        {
                            Log.Debug("{0}. Starting the process.", nameof(DoBackup));
                            process.Start();

                            Log.Debug("{0}. Start reading the output streams of the process.", nameof(DoBackup));
                            // Reading both pipes asynchronously keeps the tool from blocking when
                            // it writes a lot to either stream.
                            process.BeginErrorReadLine();
                            process.BeginOutputReadLine();

                            Exception exception = null;
                            try
                            {
                                // Polls in one-second steps so cancellation is seen while the tool
                                // runs; ThrowIfCancellationRequested leaves the loop through the
                                // finally below.
                                do
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                } while (!process.WaitForExit(1000));
                                // Once it has ended, the wait without a timeout lets the output
                                // read to its end, so the error text is complete.
                                process.WaitForExit();
                            }
                            finally
                            {
                                Log.Debug("{0}. Stop reading the output streams of the process.", nameof(DoBackup));

                                // Stops the callbacks before the collected lines are read, so the
                                // lists no longer change.
                                process.CancelOutputRead();
                                process.CancelErrorRead();

                                // The process has not exited only when the loop was left by an
                                // exception, such as cancellation, so that is the case where it is
                                // killed.
                                if (process.HasExited)
                                {
                                    int processExitCode = process.ExitCode;
                                    Log.Debug("{0}. The process exit code: \"{1}\".", nameof(DoBackup), processExitCode);

                                    if (processExitCode != 0)
                                    {
                                        // Uses all standard error lines, or the first 16 standard
                                        // output lines when there are none; for example three
                                        // error lines are joined by newlines into a three-line
                                        // message.
                                        string processOutput = string.Join(Environment.NewLine, errorStrings.Count > 0 ? errorStrings : outputStrings.Take(16));
                                        // The exception is only built here and thrown after the
                                        // finally, so reading has stopped before the caller sees
                                        // it.
                                        exception = MySqlCliConnectionHandler.GetMySqlCliException(connectionInfo, process, processOutput);
                                    }
                                }
                                else
                                {
                                    Log.Debug("{0}. Killing the process.", nameof(DoBackup));
                                    try
                                    {
                                        // Kill can fail if the tool exits at that moment; the
                                        // failure is only logged so the original exception, such
                                        // as the cancellation, keeps propagating.
                                        process.Kill();
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warn(ex, "{0}. Failed to kill the process.", nameof(DoBackup));
                                    }
                                }
                            }

                            if (exception != null)
                                throw exception;
                        }
                        finally
                        {
                            // Detaching the handlers before disposal releases the closures over
                            // the two lists.
                            process.ErrorDataReceived -= errorDataReceived;
                            process.OutputDataReceived -= outputDataReceived;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything, cancellation and the exit-code exception included, so every
                // failed run goes through the file cleanup below.
                Log.Error(ex, nameof(DoBackup));

                // Removes a partial dump so a failed run leaves no file that could pass as a
                // complete backup.
                if (!string.IsNullOrEmpty(outputFileName) && File.Exists(outputFileName))
                {
                    try
                    {
                        Log.Debug("{0}. Deleting the file... Path: \"{1}\".", nameof(DoBackup), outputFileName);
                        File.Delete(outputFileName);
                    }
                    catch (Exception deleteEx)
                    {
                        Log.Error(deleteEx, "{0}. Failed to delete the backup file.", nameof(DoBackup));
                    }
                }

                // A bare throw keeps the original exception and stack for the caller.
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoBackup), outputFileName);
            return outputFileName;
        }

        /// <summary>
        /// Builds the full argument string: connection arguments first, then one block per option,
        /// then the raw extra parameters. Each block adds its default only when the extra
        /// parameters do not already name that flag or its opposite; ParamExists compares whole
        /// space-separated tokens, ParamEqExists looks for "name=" anywhere in the raw text. For
        /// example SqlDropTable true with extras "--skip-add-drop-table" adds neither drop-table
        /// flag. Forbidden extras throw InvalidOperationException before anything is added.
        /// </summary>
        private static string GetCommandLineArguments(
            string pathToDumpExe,
            MySqlConnectionInfo connectionInfo,
            string dbName,
            string resultFilePath,
            MySqlBackupOptions options,
            bool flushLogs,
            MySqlEngine mySqlEngine)
        {
            Log.Debug("{0}. Begin.", nameof(GetCommandLineArguments));

            StringBuilder commandLineStringBuilder = new StringBuilder(
                GetCommandLineConnectionArguments(connectionInfo, dbName, options.NoCreateDatabaseStatement, resultFilePath, options.PasswordInEnv, connectionInfo.Timeout));

            // Splits on single spaces and drops empty entries, so "--force  --quick" gives two
            // tokens; a quoted value containing spaces is split into several tokens.
            var extraCommandLineParams = string.IsNullOrEmpty(options.ExtraCommandLineParameters)
                ? new string[] { }
                : options.ExtraCommandLineParameters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            InvalidOperationException exception;
            // Validation runs before any option is appended, so a bad extra parameter fails the
            // whole call.
            if (!CheckExtraCommandLineParams(extraCommandLineParams, out exception))
            {
                throw exception;
            }

            //
            // SourceData
            //

            if (flushLogs && !ParamEqExists(options.ExtraCommandLineParameters, SourceDataParamName, MasterDataParamName) &&
                !ParamExists(extraCommandLineParams, SourceDataParamName, MasterDataParamName))
            {
                // Chooses the option name by tool version and engine: a null version or 8.0.26 and
                // later on a non-MariaDB engine gives --source-data, anything else --master-data.
                // For example 8.0.36 on MySQL gives --source-data=2 and 10.11.6 on MariaDB gives
                // --master-data=2. The value 2 makes the tool write the log position as a
                // commented line, which ExtractStartBinlogFileName reads.
                Version mySqlDumpVersion = GetMySqlDumpVersion(pathToDumpExe);
                commandLineStringBuilder.AppendFormat(" {0}={1}",
                    mySqlDumpVersion == null
                        ? SourceDataParamName
                        : mySqlDumpVersion >= new Version(8, 0, 26) && mySqlEngine != MySqlEngine.MariaDB
                            ? SourceDataParamName
                            : MasterDataParamName,
                    2);
            }

            //
            // ReplaceParamName
            //

            if (options.SqlType == ExportOptions.SqlType.REPLACE && !ParamExists(extraCommandLineParams, ReplaceParamName))
            {
                // Only the REPLACE SQL type adds --replace; other types leave the tool's INSERT
                // statements.
                commandLineStringBuilder.AppendFormat(" {0}", ReplaceParamName);
            }

            //
            // Information comments
            //

            if (!ParamExists(extraCommandLineParams, CommentsParamName, SkipCommentsParamName))
            {
                // One of the pair is always added unless the user gave either, so the tool's own
                // default for comments never applies.
                commandLineStringBuilder.AppendFormat(" {0}", options.SQLIncludeComments ? CommentsParamName : SkipCommentsParamName);
            }
            // Added only when the option is on; there is no opposite flag to add when it is off.
            if (options.SqlUseTransaction && !ParamExists(extraCommandLineParams, SingleTransactionParamName))
            {
                commandLineStringBuilder.AppendFormat(" {0}", SingleTransactionParamName);
            }

            //
            // DisableKeys
            //

            if (!ParamExists(extraCommandLineParams, DisableKeysParamName, SkipDisableKeysParamName))
            {
                // SqlDisableFk decides between --disable-keys and --skip-disable-keys, again
                // unless the user gave either.
                commandLineStringBuilder.AppendFormat(" {0}", options.SqlDisableFk ? DisableKeysParamName : SkipDisableKeysParamName);
            }

            //
            // SQLCompatibility
            //

            if (options.SQLCompatibility != ExportOptions.SqlCompatibility.NONE &&
                options.SQLCompatibility != ExportOptions.SqlCompatibility.NONE &&
                !ParamEqExists(options.ExtraCommandLineParameters, CompatibleParamName))
            {
                // The enum value is written through its ToString, so the flag's value is the
                // member name; only a name=value form in the extras blocks it.
                commandLineStringBuilder.AppendFormat(" {0}={1}", CompatibleParamName, options.SQLCompatibility);
            }

            //
            // DropDatabase
            //

            if (!ParamExists(extraCommandLineParams, AddDropDatabaseParamName, SkipAddDropDatabaseParamName))
            {
                // SqlDropDatabase picks between adding and skipping DROP DATABASE statements
                // unless the extras name either.
                commandLineStringBuilder.AppendFormat(" {0}", options.SqlDropDatabase ? AddDropDatabaseParamName : SkipAddDropDatabaseParamName);
            }

            //
            // Structure
            //

            if (!options.SqlStructure && !ParamExists(extraCommandLineParams, NoCreateInfoParamName))
            {
                // With structure off the tool writes no CREATE TABLE statements.
                commandLineStringBuilder.AppendFormat(" {0}", NoCreateInfoParamName);
            }

            //
            // DropTable
            //

            if (!ParamExists(extraCommandLineParams, AddDropTableParamName, SkipAddDropTableParamName))
            {
                // SqlDropTable picks between the drop-table pair unless the extras name either.
                commandLineStringBuilder.AppendFormat(" {0}", options.SqlDropTable ? AddDropTableParamName : SkipAddDropTableParamName);
            }

            //
            // BackQuotes
            //

            if (!ParamExists(extraCommandLineParams, QuoteNamesParamName, SkipQuoteNamesParamName))
            {
                // SqlBackQuotes picks between quoting and not quoting identifiers unless the
                // extras name either.
                commandLineStringBuilder.AppendFormat(" {0}", options.SqlBackQuotes ? QuoteNamesParamName : SkipQuoteNamesParamName);
            }

            //
            // ProcedureFunction
            //

            if (options.SqlProcedureFunction && !ParamExists(extraCommandLineParams, RoutinesParamName))
            {
                // Stored procedures and functions are dumped only when the option asks for them.
                commandLineStringBuilder.AppendFormat(" {0}", RoutinesParamName);
            }

            //
            // CreateDatabase
            //

            if (!options.SqlStructure || options.NoCreateDatabaseStatement)
            {
                // Added when structure is off or no CREATE DATABASE is wanted; the same
                // NoCreateDatabaseStatement value was also passed to the connection arguments
                // above.
                if (!ParamExists(extraCommandLineParams, NoCreateDbParamName))
                {
                    commandLineStringBuilder.AppendFormat(" {0}", NoCreateDbParamName);
                }
            }

            //
            // Data
            //

            if (!options.SqlData && !ParamExists(extraCommandLineParams, NoDataParamName))
            {
                // With data off only structure, and whatever other objects were requested, is
                // written.
                commandLineStringBuilder.AppendFormat(" {0}", NoDataParamName);
            }

            //
            // Columns
            //

            if (options.SqlColumns && !ParamExists(extraCommandLineParams, CompleteInsertParamName))
            {
                // Column names in each INSERT are added only when the option asks for them.
                commandLineStringBuilder.AppendFormat(" {0}", CompleteInsertParamName);
            }

            //
            // ExtendedInsert
            //

            if (!ParamExists(extraCommandLineParams, ExtendedInsertParamName, SkipExtendedInsertParamName, SkipExtendedInsertShortParamName))
            {
                // SqlExtended picks between multi-row and single-row INSERT statements unless the
                // extras name any of the three forms.
                commandLineStringBuilder.AppendFormat(" {0}", options.SqlExtended ? ExtendedInsertParamName : SkipExtendedInsertParamName);
            }

            //
            // MaxAllowedPacket
            //

            if (!ParamEqExists(options.ExtraCommandLineParameters, MaxAllowedPacketParamName))
            {
                // MaxAllowedPacket is taken as megabytes: 64 gives --max_allowed_packet=64M.
                commandLineStringBuilder.AppendFormat(" {0}={1}M", MaxAllowedPacketParamName, options.MaxAllowedPacket);
            }

            //
            // Ignore
            //

            if (options.SqlIgnore && !ParamExists(extraCommandLineParams, InsertIgnoreParamName))
            {
                commandLineStringBuilder.AppendFormat(" {0}", InsertIgnoreParamName);
            }

            //
            // HexForBlob
            //

            if (options.SqlHexForBlob && !ParamExists(extraCommandLineParams, HexBlobParamName))
            {
                commandLineStringBuilder.AppendFormat(" {0}", HexBlobParamName);
            }

            //
            // LockTables
            //

            if (!ParamEqExists(options.ExtraCommandLineParameters, LockTablesParamName))
            {
                // Always written with an explicit true or false value unless the extras already
                // set it with an equals sign.
                commandLineStringBuilder.AppendFormat(" {0}={1}", LockTablesParamName, options.LockTables ? "true" : "false");
            }

            //
            // DefaultCharacterSet
            //

            if (!ParamEqExists(options.ExtraCommandLineParameters, DefaultCharacterSetParamName))
            {
                // The character set is fixed to utf8mb4 unless the extras set it with an equals
                // sign.
                commandLineStringBuilder.AppendFormat(" {0}=utf8mb4", DefaultCharacterSetParamName);
            }

            //
            // ColumnStatistics
            //

            if (options.SqlColumnStatistics.HasValue && !ParamEqExists(options.ExtraCommandLineParameters, ColumnStatisticsParamName))
            {
                // Only an explicit false adds --column-statistics=0; true or null add nothing and
                // leave the tool's default.
                if (!options.SqlColumnStatistics.Value)
                {
                    commandLineStringBuilder.AppendFormat(" {0}=0", ColumnStatisticsParamName);
                }
            }

            //
            // Force
            //

            if (!ParamExists(extraCommandLineParams, ForceParamName, ForceShortParamName))
            {
                // Added by default so the tool keeps going past errors; the extras can hold it in
                // either spelling.
                commandLineStringBuilder.AppendFormat(" {0}", ForceParamName);
            }

            //
            // Quick
            //

            if (!ParamExists(extraCommandLineParams, QuickParamName, QuickShortParamName))
            {
                // Added by default so rows are read one at a time rather than buffered whole;
                // either spelling in the extras blocks it.
                commandLineStringBuilder.AppendFormat(" {0}", QuickParamName);
            }

            //
            // Events
            //

            if (options.Events && !ParamExists(extraCommandLineParams, EventsParamName, EventsShortParamName))
            {
                // Scheduled events are dumped only when the option asks for them.
                commandLineStringBuilder.AppendFormat(" {0}", EventsParamName);
            }

            //
            // FlushLogs
            //

            if (flushLogs)
            {
                // Added whenever flushLogs is set, with no check of the extra parameters.
                commandLineStringBuilder.AppendFormat(" {0}", FlushLogsParamName);
            }

            //
            // AdditionalServerParameters
            //
            AddParameters(commandLineStringBuilder, extraCommandLineParams, SkipAddLocksParamName, CreateOptionsParamName, SetCharsetParamName);
            // --skip-lock-tables is added only when LockTables is off, next to the
            // --lock-tables=false written above; the three flags before it are added unless
            // already present as tokens.
            if (!options.LockTables)
            {
                AddParameters(commandLineStringBuilder, extraCommandLineParams, SkipLockTables);
            }

            //
            // CustomOptions
            //
            if (!string.IsNullOrEmpty(options.ExtraCommandLineParameters))
            {
                // The raw extra text is appended last and unchanged, so the user's flags follow
                // every default they did not suppress.
                commandLineStringBuilder.AppendFormat(" {0}", options.ExtraCommandLineParameters);
            }

            Log.Debug("{0}. Return.", nameof(GetCommandLineArguments));
            return commandLineStringBuilder.ToString();
        }

        /// <summary>
        /// Builds the host, port, user, password, database and timeout part of the command line and
        /// appends the quoted result file path. With SSH the tool connects to localhost on the
        /// mapped port, otherwise to the server on its port; for example UseSsh with SshMappedPort
        /// 13306 gives localhost and 13306. A null or empty resultFilePath adds no --result-file.
        /// </summary>
        private static string GetCommandLineConnectionArguments(
            MySqlConnectionInfo connectionInfo,
            string dbName,
            bool noCreateDb,
            string resultFilePath,
            bool passInEnv,
            int timeout)
        {
            ushort port = connectionInfo.UseSsh ? connectionInfo.SshMappedPort : connectionInfo.ServerPort;
            StringBuilder connectionStringBuilder = MySqlCliArgsHelper.GetMySqlDumpCliArgs(
                connectionInfo.UseSsh ? "localhost" : connectionInfo.Server,
                port,
                connectionInfo.Username,
                connectionInfo.Password,
                dbName,
                passInEnv,
                noCreateDb,
                timeout);
            if (!string.IsNullOrEmpty(resultFilePath))
            {
                connectionStringBuilder.Append(" --result-file=\"" + resultFilePath + "\"");
            }

            return connectionStringBuilder.ToString();
        }

        /// <summary>
        /// True only for a token equal to the name with ordinal, case-sensitive comparison; a null
        /// array gives false.
        /// </summary>
        private static bool ParamExists(string[] extraCommandLineParams, string param1)
        {
            if (extraCommandLineParams == null)
                return false;

            return extraCommandLineParams.Any(x => x.Equals(param1));
        }

        /// <summary>
        /// Searches the raw extra text for "name=" anywhere, so "--lock-tables=0" counts for
        /// --lock-tables while a bare "--lock-tables" token does not; IndexOf(string) here compares
        /// with the current culture and is case-sensitive.
        /// </summary>
        private static bool ParamEqExists(string extraCommandLineParams, string param1)
        {
            return !string.IsNullOrEmpty(extraCommandLineParams) &&
                extraCommandLineParams.IndexOf(param1 + "=") >= 0;
        }

        /// <summary>
        /// True when either name followed by an equals sign appears anywhere in the raw extra text.
        /// </summary>
        private static bool ParamEqExists(string extraCommandLineParams, string param1, string param2)
        {
            return !string.IsNullOrEmpty(extraCommandLineParams) &&
                (extraCommandLineParams.IndexOf(param1 + "=") >= 0 || extraCommandLineParams.IndexOf(param2 + "=") >= 0);
        }

        /// <summary>
        /// True when a token equals either name exactly; a null array gives false.
        /// </summary>
        private static bool ParamExists(string[] extraCommandLineParams, string param1, string param2)
        {
            if (extraCommandLineParams == null)
                return false;

            return extraCommandLineParams.Any(x => x.Equals(param1)) ||
                extraCommandLineParams.Any(x => x.Equals(param2));
        }

        /// <summary>
        /// True when a token equals any of the three names exactly; a null array gives false.
        /// </summary>
        private static bool ParamExists(string[] extraCommandLineParams, string param1, string param2, string param3)
        {
            if (extraCommandLineParams == null)
                return false;

            return extraCommandLineParams.Any(x => x.Equals(param1)) ||
                extraCommandLineParams.Any(x => x.Equals(param2)) ||
                extraCommandLineParams.Any(x => x.Equals(param3));
        }

        /// <summary>
        /// Appends each parameter in the order given unless it is already an exact token in the
        /// extras, and returns the same builder.
        /// </summary>
        private static StringBuilder AddParameters(StringBuilder sb, string[] extraCommandLineParams, params string[] parameters)
        {
            foreach (var parameter in parameters)
            {
                if (!ParamExists(extraCommandLineParams, parameter))
                {
                    sb.AppendFormat(" {0}", parameter);
                }
            }
            return sb;
        }

        /// <summary>
        /// Rejects the tokens -h, --use and -P as whole words and any token containing --password=
        /// or --result-file=, with the first rule hit deciding the message; a null or empty array
        /// passes. The comparison ignores case, so "-p" is rejected as well and the message quotes
        /// "-p".
        /// </summary>
        private static bool CheckExtraCommandLineParams(string[] extraCommandLineParams, out InvalidOperationException exception)
        {
            bool result;
            if (extraCommandLineParams == null || extraCommandLineParams.Length == 0)
            {
                result = true;
                exception = null;
            }
            else
            {
                string[] parameters =
                    new[]
                    {
                        "-h", "--use", "-P"
                    };

                // Returns the first offending token as the user typed it, so the error message
                // shows the user's own spelling.
                string paramName = extraCommandLineParams.FirstOrDefault(x => parameters.Any(x1 => x1.Equals(x, StringComparison.InvariantCultureIgnoreCase)));
                if (!string.IsNullOrEmpty(paramName))
                {
                    result = false;
                    exception = new InvalidOperationException(string.Concat("\"", paramName, "\" parameter is not allowed to use in extra command line parameters"));
                }
                else if (extraCommandLineParams.Any(x => x.IndexOf("--password=", StringComparison.InvariantCultureIgnoreCase) >= 0))
                {
                    result = false;
                    exception = new InvalidOperationException("\"--password\" parameter is not allowed to use in extra command line parameters");
                }
                else if (extraCommandLineParams.Any(x => x.IndexOf("--result-file=", StringComparison.InvariantCultureIgnoreCase) >= 0))
                {
                    result = false;
                    exception = new InvalidOperationException("\"--result-file\" parameter is not allowed to use in extra command line parameters");
                }
                else
                {
                    result = true;
                    exception = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Opens a reader, retrying every 250 ms on IOException until the elapsed time passes the
        /// timeout and then rethrowing. FileNotFoundException is an IOException, so a missing file
        /// is retried for the whole timeout before it throws; since the check runs after a failed
        /// attempt, the total wait can exceed the timeout by one pause.
        /// </summary>
        private static StreamReader OpenFileStreamReader(string filePath, TimeSpan timeout)
        {
            Log.Debug("{0}. Begin. FilePath: \"{1}\".", nameof(OpenFileStreamReader), filePath);

            StreamReader result;
            
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    Log.Debug("{0}. Opening the file stream reader... File: \"{1}\".", nameof(OpenFileStreamReader), filePath);
                    result = new StreamReader(filePath);
                }
                catch (IOException ex)
                {
                    if (sw.Elapsed > timeout)
                    {
                        Log.Warn(ex, "{0}. The operation timed out. Throw the exception.", nameof(OpenFileStreamReader));
                        throw;
                    }

                    var pause = TimeSpan.FromMilliseconds(250);
                    Log.Warn(ex, "{0}. Try again after the pause: \"{1}\".", nameof(OpenFileStreamReader), pause);

                    System.Threading.Thread.Sleep(pause);
                    continue;
                }

                break;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(OpenFileStreamReader), result);
            return result;
        }

        /// <summary>
        /// Copies the source dump into the destination line by line, deleting any existing
        /// destination first. The header comment block goes once before the first line that is
        /// empty or does not start with "--", that is, after the leading comment lines; with
        /// SqlIfNotExists every CREATE TABLE at the start of a line gains IF NOT EXISTS.
        /// </summary>
        internal static void EditBackupFile(string sourceFilePath, string destinationFilePath, MySqlBackupOptions mySqlBackupOptions)
        {
            Log.Debug("{0}. Begin. SourceFilePath: \"{1}\"; DestinationFilePath: \"{2}\".", nameof(EditBackupFile), sourceFilePath, destinationFilePath);

            FileInfo destinationFile = new FileInfo(destinationFilePath);

            var addSqlHeader = !string.IsNullOrEmpty(mySqlBackupOptions.SQLHeaderComment);

            var timer = Stopwatch.StartNew();
            try
            {
                using (StreamReader sourceFileReader = OpenFileStreamReader(sourceFilePath, TimeSpan.FromSeconds(15)))
                {
                    // Deleting first matters because OpenWrite on an existing file does not
                    // truncate it, which would leave old bytes past the new end; Refresh updates
                    // the cached FileInfo state after the delete.
                    if (destinationFile.Exists)
                    {
                        Log.Debug("{0}. Deleting the destination file... TmpFile: \"{1}\".", nameof(EditBackupFile), destinationFile.FullName);

                        destinationFile.Delete();
                        destinationFile.Refresh();
                    }
                    else
                    {
                        Log.Debug("{0}. The destination file does not exist. TmpFile: \"{1}\".", nameof(EditBackupFile), destinationFile.FullName);
                    }


                    using (FileStream destinationFileStream = destinationFile.OpenWrite())
                    using (var destinationFileStreamWriter = new StreamWriter(destinationFileStream))
                    {
                        var rowCounter = 0L;
                        string line;
                        while ((line = sourceFileReader.ReadLine()) != null)
                        {
                            ++rowCounter;
                            
                            // Progress is logged at most once per minute of copying, with the
                            // running line number.
                            if (timer.ElapsedMilliseconds >= 60000)
                            {
                                Log.Debug("{0}. Checking line... LineNumber: \"{1}\".", nameof(EditBackupFile), rowCounter);
                                timer.Reset();
                                timer.Start();
                            }

                            if (addSqlHeader)
                            {
                                // For a source starting "-- MySQL dump", "--", "", "CREATE ..."
                                // the header lands before the empty third line; a source made only
                                // of comment lines gets no header.
                                if (String.IsNullOrEmpty(line) || !line.StartsWith("--"))
                                {
                                    destinationFileStreamWriter.WriteLine();
                                    destinationFileStreamWriter.WriteLine("--");
                                    // Splits on the two characters backslash and n, not on a
                                    // newline: "A\nB" becomes the lines "-- A" and "-- B".
                                    foreach (string headLine in mySqlBackupOptions.SQLHeaderComment.Split(new[] { "\\n" }, StringSplitOptions.None))
                                    {
                                        destinationFileStreamWriter.WriteLine("-- " + headLine);
                                    }

                                    destinationFileStreamWriter.WriteLine("--");
                                    // Cleared so the header is written once, however many later
                                    // lines qualify.
                                    addSqlHeader = false;
                                }
                            }

                            if (mySqlBackupOptions.SqlIfNotExists)
                            {
                                // Comment and empty lines are never rewritten.
                                if (!String.IsNullOrEmpty(line) && !line.StartsWith("--"))
                                {
                                    // The optional group absorbs an IF NOT EXISTS already present,
                                    // so it is not doubled; "create table `t` (" becomes "CREATE
                                    // TABLE IF NOT EXISTS `t` (", and the keywords come out upper
                                    // case.
                                    line = Regex.Replace(line, @"^CREATE\s+TABLE(\s+IF\s+NOT\s+EXISTS)?", "CREATE TABLE IF NOT EXISTS", RegexOptions.IgnoreCase);
                                }
                            }

                            // The line itself is always written, after the header when the header
                            // was inserted just before it.
                            destinationFileStreamWriter.WriteLine(line);
                        }
                    }
                }
            }
            finally
            {
                timer.Stop();
            }

            Log.Debug("{0}. Return.", nameof(EditBackupFile));
        }

        /// <summary>
        /// Scans the head of a dump for the commented CHANGE MASTER TO or CHANGE REPLICATION SOURCE
        /// TO line and returns the quoted log file name, so "-- CHANGE MASTER TO
        /// MASTER_LOG_FILE='binlog.000042', MASTER_LOG_POS=157;" gives "binlog.000042". Returns
        /// null when a USE line comes first or nothing matches within 257 lines.
        /// </summary>
        internal static string ExtractStartBinlogFileName(string pathToDumpFile)
        {
            Log.Debug("{0}. Begin. PathToDumpFile: \"{1}\".", nameof(ExtractStartBinlogFileName), pathToDumpFile);

            string result = null;
            string line;
            int lineNumber = 0;
            // Matches the commented-out CHANGE MASTER TO or CHANGE REPLICATION SOURCE TO line that
            // mysqldump writes for --source-data=2 or --master-data=2; only the log file value is
            // captured.
            var regex = new Regex("^--\\s+CHANGE\\s+(?:MASTER|REPLICATION\\s+SOURCE)\\s+TO\\s+(?:MASTER|SOURCE)_LOG_FILE='(?'log_file_name'[^']+)',", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Opened directly without the retry of OpenFileStreamReader, so a file held open
            // elsewhere fails at once.
            using (StreamReader streamReader = new StreamReader(pathToDumpFile))
            {
                while ((line = streamReader.ReadLine()) != null)
                {
                    lineNumber++;
                    // A USE line ends the search, so a position comment after the first USE
                    // statement is never found.
                    if (line.StartsWith("USE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Log.Debug("{0}. 'USE' statement found. Break the searching.", nameof(ExtractStartBinlogFileName));
                        break;
                    }
                    if (line.StartsWith("--"))
                    {
                        Match match = regex.Match(line);
                        if (match.Success)
                        {
                            Log.Trace("{0}. Extracting value from the line: \"{1}\".", nameof(ExtractStartBinlogFileName), line);
                            result = match.Groups["log_file_name"].Value;
                            break;
                        }
                    }
                    if (lineNumber > 256)
                    {
                        Log.Debug("{0}. Break searching with the line number: \"{1}\".", nameof(ExtractStartBinlogFileName), lineNumber);
                        break;
                    }
                }

                Log.Debug("{0}. Return: \"{1}\".", nameof(ExtractStartBinlogFileName), result);
                return result;
            }
        }

        /// <summary>
        /// Yields the patterns for single-quoted, double-quoted and backtick-quoted names in that
        /// order; with FirstOrDefault after Where, the sequence stops at the first match, so later
        /// patterns are neither built nor tried.
        /// </summary>
        private static IEnumerable<Regex> EnumerateUseDatabaseRegex()
        {
            yield return _useDatabaseRegex1 ?? (_useDatabaseRegex1 = new Regex(@"^USE\s+'(?'database_name'[^']+)';", RegexOptions.IgnoreCase | RegexOptions.Singleline));
            yield return _useDatabaseRegex2 ?? (_useDatabaseRegex2 = new Regex(@"^USE\s+""(?'database_name'[^""]+)"";", RegexOptions.IgnoreCase | RegexOptions.Singleline));
            yield return _useDatabaseRegex3 ?? (_useDatabaseRegex3 = new Regex(@"^USE\s+`(?'database_name'[^`]+)`;", RegexOptions.IgnoreCase | RegexOptions.Singleline));
        }

        /// <summary>
        /// Same lazy, ordered scheme as the USE patterns, matching the "-- Dumping routines for
        /// database" comment with the name in any of the three quoting styles.
        /// </summary>
        private static IEnumerable<Regex> EnumerateDumpingRoutinesRegex()
        {
            yield return _dumpingRoutinesRegex1 ?? (_dumpingRoutinesRegex1 = new Regex(@"^--\s+Dumping\s+routines\s+for\s+database\s+'(?'database_name'[^']+)'", RegexOptions.IgnoreCase | RegexOptions.Singleline));
            yield return _dumpingRoutinesRegex2 ?? (_dumpingRoutinesRegex2 = new Regex(@"^--\s+Dumping\s+routines\s+for\s+database\s+""(?'database_name'[^""]+)""", RegexOptions.IgnoreCase | RegexOptions.Singleline));
            yield return _dumpingRoutinesRegex3 ?? (_dumpingRoutinesRegex3 = new Regex(@"^--\s+Dumping\s+routines\s+for\s+database\s+`(?'database_name'[^`]+)`", RegexOptions.IgnoreCase | RegexOptions.Singleline));
        }

        /// <summary>
        /// Looks through at most the first 512 lines for a USE statement or a "Dumping routines"
        /// comment naming the database; "USE `shop`;" gives "shop". When neither is found, the name
        /// comes from the file name through the MySQL backup file name patterns, or failing that
        /// from the file name passed through Path.ChangeExtension with an empty extension.
        /// </summary>
        internal static string GetDatabaseName(string pathToDumpFile)
        {
            Log.Debug("{0}. Begin. PathToDumpFile: \"{1}\".", nameof(GetDatabaseName), pathToDumpFile);

            string result = null;

            string line;
            int lineNumber = 0;
            // Uses the retrying reader, so a dump still held open elsewhere is retried for up to
            // 15 seconds.
            using (StreamReader streamReader = OpenFileStreamReader(pathToDumpFile, TimeSpan.FromSeconds(15)))
            {
                while ((line = streamReader.ReadLine()) != null)
                {
                    lineNumber++;

                    // Only lines starting with USE in any case are tried against the USE patterns,
                    // and only lines starting with "--" against the routines patterns; every other
                    // line gives null.
                    Match match =
                        line != null
                            ? line.StartsWith("USE", StringComparison.OrdinalIgnoreCase)
                                ? EnumerateUseDatabaseRegex().Select(p => p.Match(line)).Where(p => p.Success).FirstOrDefault()
                                : line.StartsWith("--") 
                                    ? EnumerateDumpingRoutinesRegex().Select(p => p.Match(line)).Where(p => p.Success).FirstOrDefault()
                                    : null
                            : null;
                    if (match?.Success == true)
                    {
                        Log.Trace("{0}. Extracting value from the line: \"{1}\".", nameof(GetDatabaseName), line);
                        result = match.Groups["database_name"].Value;
                        break;
                    }

                    // The count includes the current line, so the search covers at most 512 lines.
                    if (lineNumber >= 512)
                    {
                        Log.Debug("{0}. Break searching with the line number: \"{1}\".", nameof(GetDatabaseName), lineNumber);
                        break;
                    }
                }
            }

            if (result == null)
            {
                var fileName = Path.GetFileName(pathToDumpFile);
                Log.Debug("{0}. Extracting value from the file name: \"{1}\".", nameof(GetDatabaseName), fileName);
                // The extension patterns come from the server feature set for the MySQL server
                // type and are handed to BackupFileNameHelper to split the file name.
                var fileNameExtensions = ServerFeaturesFactory.GetServerFeatures(Tortevik.SqlServerMeta.ServerType.MySqlServer).GetBackupFileExtensionPatterns().ToArray();
                var backupFileNameHelper = new BackupFileNameHelper(fileNameExtensions);
                result = backupFileNameHelper.GetBackupFileInfo(fileName)?.ObjectName ?? Path.ChangeExtension(fileName, string.Empty);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetDatabaseName), result);
            return result;
        }

        #region Service

        /// <summary>
        /// Resolved through LogManager on every access rather than held in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion Service

        #endregion Methods
    }
}
