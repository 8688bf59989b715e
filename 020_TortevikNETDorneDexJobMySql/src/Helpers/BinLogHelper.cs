/*
 * Runs an external binlog tool as a child process and turns its standard output into a SQL script
 * file, prefixed with a statement that disables foreign key checks for the session.
 * ExtractDumpFile builds the command line through GetCommandLineArguments, writes output lines to
 * the file as they arrive and collects error lines in memory. It polls for exit once per second so
 * the cancellation token can end the wait. A nonzero exit code raises an exception carrying the
 * first error lines, and a process still running when the method leaves is killed.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Tortevik.NET.DorneDex.Job.MySql.impl;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers
{
    internal static class BinLogHelper
    {
        /// <summary>
        /// Throws OperationCanceledException when cancelled, and InvalidOperationException when the
        /// tool exits with a nonzero code.
        /// </summary>
        internal static void ExtractDumpFile(string pathToBinLogExe, string oldDatabaseName, string newDatabaseName,
            string pathToBinLogFile, string pathToOutputFile, MySqlEngine mySqlEngine, CancellationToken cancellationToken)
        {
            Logger log = Log;

            log.Debug(
                "{0}. Begin. PathToBinLogExe: \"{1}\"; OldDatabaseName: \"{2}\"; NewDatabaseName: \"{3}\"; PathToBinLogFile: \"{4}\"; PathToOutputFile: \"{5}\".",
                nameof(ExtractDumpFile), pathToBinLogExe, oldDatabaseName, newDatabaseName, pathToBinLogFile, pathToOutputFile);

            // The file is opened below with FileMode.CreateNew, which throws if the file exists,
            // so any earlier result is removed first.
            if (File.Exists(pathToOutputFile))
            {
                log.Debug("{0}. The output file already exists. Delete the file: \"{1}\".", nameof(ExtractDumpFile),
                    pathToOutputFile);

                File.Delete(pathToOutputFile);
            }

            var startInfo = new ProcessStartInfo(pathToBinLogExe)
            {
                Arguments = GetCommandLineArguments(oldDatabaseName, newDatabaseName, pathToBinLogFile, mySqlEngine),
                UseShellExecute = false,
                CreateNoWindow = true,
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8,
                StandardOutputEncoding = Encoding.UTF8,
            };

            // The error callback fills this list, which is read only after reading has stopped.
            // The exception is held rather than thrown so that the process, writer and file are
            // all disposed first.
            List<string> errorStrings = new List<string>();
            InvalidOperationException exception = null;

            var productInfo = global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.ProductInfo;

            // FileShare.None keeps the file exclusive while the script is written, and disposing
            // the writer flushes it.
            using (FileStream stream = File.Open(pathToOutputFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            using (var streamWriter = new StreamWriter(stream))
            {
                // These header lines are written before the process starts, so they always come
                // before any tool output in the file.
                streamWriter.WriteLine($"-- {productInfo.ProductName}: Disable foreign key checking for the current session.");
                streamWriter.WriteLine("SET @@SESSION.FOREIGN_KEY_CHECKS=0;");
                streamWriter.WriteLine();

                using (Process process = new Process { StartInfo = startInfo })
                {
                    DataReceivedEventHandler errorDataReceivedHandler = (sender, args) =>
                    {
                        string data = args.Data;

                        if (data != null)
                        {
                            log.Debug("{0}. ErrorDataReceived. Data: \"{1}\".", nameof(ExtractDumpFile), data);
                            errorStrings.Add(data);
                        }
                    };

                    DataReceivedEventHandler outputDataReceivedHandler = (sender, args) =>
                    {
                        // A null Data value marks the end of the stream and is not written.
                        if (args.Data != null)
                            streamWriter.WriteLine(args.Data);
                    };

                    process.ErrorDataReceived += errorDataReceivedHandler;
                    process.OutputDataReceived += outputDataReceivedHandler;

                    try
                    {
                        log.Debug("{0}. Starting the process.", nameof(ExtractDumpFile));
                        process.Start();
                        log.Debug("{0}. Start reading the output streams of the process.", nameof(ExtractDumpFile));
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();

                        // The timed wait lets the loop check cancellation at least once per
                        // second. A cancellation throws and goes straight to the finally block,
                        // which kills the process.
                        do
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        while (!process.WaitForExit(1000));

                        // The untimed wait also waits until the redirected streams reach their end,
                        // so every output line has been written before reading is stopped.
                        process.WaitForExit();
                    }
                    finally
                    {
                        try
                        {
                            log.Debug("{0}. Stop reading the output streams of the process.", nameof(ExtractDumpFile));
                            // Reading is stopped here so no callback writes to the stream writer
                            // after it is disposed.
                            process.CancelOutputRead();
                            process.CancelErrorRead();

                            if (process.HasExited)
                            {
                                int exitCode = process.ExitCode;
                                log.Debug("{0}. The process exit code: \"{1}\".", nameof(ExtractDumpFile), exitCode);

                                if (exitCode != 0)
                                    exception =
                                        new InvalidOperationException(string.Join(Environment.NewLine, errorStrings.Take(16)));
                            }
                            else
                            {
                                log.Debug("{0}. Killing the process.", nameof(ExtractDumpFile));

                                // Kill can fail, for example if the process exits just before the
                                // call. The failure is only logged, so an exception already
                                // propagating, such as a cancellation, is not replaced.
                                try
                                {
                                    process.Kill();
                                }
                                catch (Exception e)
                                {
                                    log.Warn(e, "{0}. Failed to kill the process.", nameof(ExtractDumpFile));
                                }
                            }
                        }
                        finally
                        {
                            // Detaching the handlers releases the closures that hold the stream
                            // writer and the error list.
                            process.ErrorDataReceived -= errorDataReceivedHandler;
                            process.OutputDataReceived -= outputDataReceivedHandler;
                        }
                    }
                }
            }

            // This is reached only after the file is closed. The lines written before the failure
            // stay in the file.
            if (exception != null)
                throw exception;

            log.Debug("{0}. Return.", nameof(ExtractDumpFile));
        }

        /// <summary>
        /// Builds the quoted binlog path, --disable-log-bin and a --database filter. When the names
        /// differ, it adds two --rewrite-db mappings. For example, with old "shop" and new "shop2",
        /// it maps "shop2" to "shop2_tmp_lock" and "shop" to "shop2". Engine values other than
        /// Unknown and MariaDB throw NotImplementedException.
        /// </summary>
        private static string GetCommandLineArguments(string oldDatabaseName, string newDatabaseName, string pathToBinLogFile,
            MySqlEngine mySqlEngine)
        {
            Logger log = Log;
            log.Debug("{0}. OldDatabaseName: \"{1}\"; NewDatabaseName: \"{2}\"; PathToBinLogFile: \"{3}\"; MySqlEngine: \"{4}\".",
                nameof(GetCommandLineArguments), oldDatabaseName, newDatabaseName, pathToBinLogFile, mySqlEngine);

            // Statements already aimed at the new name are mapped to this name, which keeps them
            // apart from those rewritten from the old name.
            string tempDb = newDatabaseName + "_tmp_lock";

            string arguments;

            switch (mySqlEngine)
            {
                // When renaming, this branch filters on the new database name.
                case MySqlEngine.Unknown:
                    if (oldDatabaseName == newDatabaseName)
                        arguments = $@"""{pathToBinLogFile}"" --disable-log-bin --database=""{newDatabaseName}""";
                    else
                        arguments =
                            $@"""{pathToBinLogFile}"" --disable-log-bin --database=""{newDatabaseName}"" --rewrite-db=""{newDatabaseName}->{tempDb}"" --rewrite-db=""{oldDatabaseName}->{newDatabaseName}""";
                    break;

                // Unlike the Unknown branch, this branch filters on the old database name when
                // renaming.
                case MySqlEngine.MariaDB:
                    if (oldDatabaseName == newDatabaseName)
                        arguments = $@"""{pathToBinLogFile}"" --disable-log-bin --database=""{newDatabaseName}""";
                    else
                        arguments =
                            $@"""{pathToBinLogFile}"" --disable-log-bin --database=""{oldDatabaseName}"" --rewrite-db=""{newDatabaseName}->{tempDb}"" --rewrite-db=""{oldDatabaseName}->{newDatabaseName}""";
                    break;

                default:
                    throw new NotImplementedException(
                        $@"Can't get arguments for mysqlbinlog for ""{mySqlEngine}"" MySQL engine.");
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetCommandLineArguments), arguments);

            return arguments;
        }

        /// <summary>
        /// Each access calls GetCurrentClassLogger, so the methods read it once into a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
