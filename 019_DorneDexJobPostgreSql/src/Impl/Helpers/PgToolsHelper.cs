using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Job.Business.Common;
using NLog;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Impl.Connection;

namespace DorneDex.Job.PostgreSql.Impl.Helpers
{
    public static class PgToolsHelper
    {
        internal static (string, string) GetBackupToolsInfo(PostgreSqlConnectionInfo PostgreConnection)
        {
            // Runs pg_dump --version from the configured client tools path and captures its
            // output.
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

                // Waiting for exit before reading stdout is fine here because the version output
                // is tiny; large output could fill the pipe and block.
                proc.WaitForExit();

                versionInfo = proc.StandardOutput.ReadToEnd();
            }

            // Blank lines are dropped so the returned text holds only the version lines.
            var versionStringList = versionInfo.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where(x => !String.IsNullOrEmpty(x));

            versionInfo = String.Join(Environment.NewLine, versionStringList);

            return (PostgreSqlDef.PgDumpExe, versionInfo);
        }

        /// <summary>
        /// Returns null when pg_dump cannot be run or no version number is found.
        /// </summary>
        public static Version GetPgDumpVersion(PostgreSqlConnectionInfo PostgreConnection)
        {
            Version version = null;
            try
            {
                var toolsInfo = GetBackupToolsInfo(PostgreConnection);

                var regex = new Regex(@"\d+\.\d+\.\d+");

                var versionString = regex.Match(toolsInfo.Item2);

                // Index > 0 requires a prefix before the number, as in "pg_dump (PostgreSQL)
                // 12.3.1"; a match at position 0 or no match falls through to the two-part
                // pattern.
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

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
