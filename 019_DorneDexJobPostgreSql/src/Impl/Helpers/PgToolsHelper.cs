/*
 * Runs PostgreSQL command-line tools as hidden child processes whose output is captured rather
 * than shown. GetBackupToolsInfo runs pg_dump with --version and returns the tool name with the
 * non-blank output lines. GetPgDumpVersion parses a Version from that text and turns any failure
 * into null. ExecutePostgreSqlCommand is separate: it runs any tool with the connection's
 * environment variables, gathers its output, and turns cancellation or a non-zero exit code into
 * exceptions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Job.Business.Common;
using NLog;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Impl.Connection;
using DorneDex.Job.PostgreSql.Helper.Ext;

namespace DorneDex.Job.PostgreSql.Impl.Helpers
{
    public static class PgToolsHelper
    {
        internal static (string, string) GetBackupToolsInfo(PostgreSqlConnectionInfo PostgreConnection)
        {
            var psi = new ProcessStartInfo(PostgreSqlDef.GetPostgreSqlFilePath(PostgreConnection, PostgreSqlDef.PgDumpExe), "--version");
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;

            string versionInfo = null;
            using (Process proc = Process.Start(psi))
            {
                if (proc == null)
                {
                    throw new InvalidOperationException("Failed to create " + PostgreSqlDef.PgDumpExe + " process. The process is null.");
                }

                proc.WaitForExit();

                versionInfo = proc.StandardOutput.ReadToEnd();
            }

            // Drops blank lines so the returned text is only the lines pg_dump actually printed,
            // rejoined with the platform newline.
            var versionStringList = versionInfo.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where(x => !String.IsNullOrEmpty(x));

            versionInfo = String.Join(Environment.NewLine, versionStringList);

            return (PostgreSqlDef.PgDumpExe, versionInfo);
        }

        /// <summary>
        /// Returns null when pg_dump cannot be run or prints no recognisable version; callers must
        /// accept a null Version.
        /// </summary>
        public static Version GetPgDumpVersion(PostgreSqlConnectionInfo PostgreConnection)
        {
            Version version = null;
            try
            {
                var toolsInfo = GetBackupToolsInfo(PostgreConnection);

                var regex = new Regex(@"\d+\.\d+\.\d+");

                var versionString = regex.Match(toolsInfo.Item2);

                // A failed Match has Index 0, so this test is also the "no match" check. For
                // output such as "pg_dump (PostgreSQL) 14.5" the three-part pattern fails, and the
                // two-part pattern below matches "14.5" at a later index, giving Version 14.5.
                if (versionString.Index > 0)
                {
                    version = new Version(versionString.Value);
                }
                else // Пробуем поискать без третьего уровня.
                {
                    var regex2 = new Regex(@"\d+\.\d+");
                    versionString = regex2.Match(toolsInfo.Item2);
                    if (versionString.Index > 0)
                    {
                        version = new Version(versionString.Value);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetPgDumpVersion));
                version = null;
            }

            return version;
        }

        /// <summary>
        /// Runs a PostgreSQL tool with the connection's environment (password, SSL mode) and waits
        /// for it; a cancelled token kills it. A non-zero exit code throws PgToolProcessException
        /// with what the tool printed.
        /// </summary>
        internal static void ExecutePostgreSqlCommand(string command, string arguments, ILocalPostgreSqlConnectionInfo connectionInfo, System.Threading.CancellationToken cancellationToken)
        {
            var psi = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            // Only a full PostgreSqlConnectionInfo supplies environment variables; any other
            // ILocalPostgreSqlConnectionInfo runs the tool with the inherited environment.
            if (connectionInfo is PostgreSqlConnectionInfo postgreSqlConnectionInfo)
            {
                foreach (var variable in postgreSqlConnectionInfo.GetEnvironmentVariables())
                {
                    psi.EnvironmentVariables[variable.Key] = variable.Value;
                }
            }

            var output = new System.Collections.Generic.List<string>();
            var errors = new System.Collections.Generic.List<string>();
            using (var process = new Process { StartInfo = psi })
            {
                // The data events fire on thread-pool threads, possibly at the same moment, so
                // each list is locked while adding. A null Data marks the end of a stream and is
                // skipped.
                process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Kill throws InvalidOperationException if the process has already exited, so that
                // race is ignored. Disposing the registration after the wait stops a later
                // cancellation from killing a finished process.
                using (cancellationToken.Register(() => { try { process.Kill(); } catch (InvalidOperationException) { } }))
                {
                    process.WaitForExit();
                }

                // Checked before the exit code, so a tool killed by cancellation surfaces as
                // OperationCanceledException rather than PgToolProcessException.
                cancellationToken.ThrowIfCancellationRequested();
                if (process.ExitCode != 0)
                {
                    throw new Helper.Exceptions.PgToolProcessException(process.ExitCode, output, errors);
                }
            }
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
