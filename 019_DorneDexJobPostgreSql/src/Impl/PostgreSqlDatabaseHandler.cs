namespace DorneDex.Job.PostgreSql.Impl
{
    using NLog;
    using DorneDex.Job.PostgreSql.Business;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Net.Tortevik.DorneDex.Job.Business.Common;
    using Net.Tortevik.DorneDex.Job.Business.Interface;
    using Tortevik.SqlServerMeta.ServerFeature;

    /// <summary>
    /// Backup of PostgreSQL instances (implements IDatabaseHandler)
    /// </summary>    
    public class PostgreSqlDatabaseHandler : BaseDatabaseHandler
    {
        /// <summary>
        /// Designated constructor.
        /// </summary>
        /// <param name="job">Job for which the current database handler is created.</param>
        public PostgreSqlDatabaseHandler(IJob job)
            : base(job)
        {
        }

        /// <inheritdoc />
        protected override string GetOutputFileExt()
        {
            Log.Trace($"{nameof(this.GetOutputFileExt)}. Begin.");

            // The cast yields null for any other options type, and the next statement then throws
            // a NullReferenceException, so this handler assumes PostgreSqlBackupOptions.
            var backupOptions = this.Job.JobInfo.DatabaseBackupInfo.BackupOptions as PostgreSqlBackupOptions;

            string fileExt;

            // pg_dump format option
            string formatArgumentValue = GetArgumentValue(EnumerateArguments(backupOptions.CustomArguments), "--format", "-F");

            // backup archive file format
            PgDumpFileFormat format;

            // set dump format according to pg_dump format switch.
            if (TryGetFileFormat(formatArgumentValue, out format))
            {
                // A recognised format switch in the custom arguments takes precedence over the
                // FileFormat option, so the extension matches what pg_dump will actually write.
                Log.Trace($"{nameof(this.GetOutputFileExt)}. Take fle format from custom argument string. FormatArgumentValue: \"{formatArgumentValue}\"");
            }
            else
            {
                format = backupOptions.FileFormat;
                Log.Trace($"{nameof(this.GetOutputFileExt)}. Take file format from backup options. Format: \"{format}\"");
            }

            // Only Custom, Tar and Plain map to an extension; any other value reaching here
            // throws.
            switch (format)
            {
                case PgDumpFileFormat.Custom:
                    fileExt = ".custom";
                    break;
                case PgDumpFileFormat.Tar:
                    fileExt = ".tar";
                    break;
                case PgDumpFileFormat.Plain:
                    fileExt = ".sql";
                    break;
                default:
                    // The exception reports backupOptions.FileFormat even when the format came
                    // from the custom arguments.
                    throw new InvalidEnumArgumentException(nameof(backupOptions.FileFormat), (int)backupOptions.FileFormat, typeof(PgDumpFileFormat));
            }

            Log.Trace($"{nameof(this.GetOutputFileExt)}. Result: \"{fileExt}\".");

            return fileExt;
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetBackupExtensions()
        {
            return new PostgreSqlServerFeatures().GetBackupFileExtensions();
        }

        private static bool TryGetFileFormat(string argValue, out PgDumpFileFormat value)
        {
            // Matching is exact and case-sensitive: "p"/"plain", "c"/"custom" and "t"/"tar" are
            // accepted, and any other value, including null, returns false.
            switch (argValue)
            {
                case "p":
                case "plain":
                    value = PgDumpFileFormat.Plain;
                    return true;
                case "c":
                case "custom":
                    value = PgDumpFileFormat.Custom;
                    return true;
                case "t":
                case "tar":
                    value = PgDumpFileFormat.Tar;
                    return true;
                default:
                    value = default(PgDumpFileFormat);
                    return false;
            }
        }

        /// <summary>
        /// Searches for a backup argument begins with '--' or '-'.
        /// </summary>
        /// <param name="args">Defines a collection of backup argument names and argument values.</param>
        /// <param name="fullName">Full name of searching argument (ex. '--file=value').</param>
        /// <param name="shortName">Short name of searching argument (ex. '-f value').</param>
        /// <returns>Returns argument's string value. Returns null if the argument not found.</returns>
        private static string GetArgumentValue(
                    IEnumerable<ValueTuple<string, string>> args,
                    string fullName,
                    string shortName)
        {
            // If the switch is given twice, in either spelling, no value is returned, so a
            // repeated format falls back to the backup options.
            ValueTuple<string, string>[] arg = args.Where(x => (x.Item1 == fullName) || (x.Item1 == shortName)).ToArray();
            if (arg.Length != 1)
            {
                return null;
            }

            return arg[0].Item2;
        }

        /// <summary>
        /// Enumerates backup arguments.
        /// </summary>
        /// <param name="args">Defines a collections of backup argument names and argument values.</param>
        /// <returns>enumerator</returns>
        private static IEnumerable<ValueTuple<string, string>> EnumerateArguments(string args)
        {
            if (string.IsNullOrEmpty(args))
            {
                yield break;
            }

            // Splitting on quotes as well as spaces means a quoted value containing spaces is
            // broken into separate tokens.
            var argsArray = args.Split(new[] { '"', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
            for (int i = 0; i < argsArray.Length; i++)
            {
                // Long switches count only in the "--name=value" form; "--format tar" yields
                // nothing, and "--a=b=c" is dropped because it splits into three parts.
                if (argsArray[i].StartsWith(@"--"))
                {
                    var valArray = argsArray[i].Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (valArray.Length == 2)
                    {
                        yield return new ValueTuple<string, string>(valArray[0], valArray[1]);
                    }
                }
                else if (argsArray[i].StartsWith(@"-"))
                {
                    // end of loop?
                    if (i >= argsArray.Length - 1)
                    {
                        // A short switch as the last token has no value and is skipped.
                        break;
                    }

                    // A flag followed by another switch has no value and does not consume it.
                    if (argsArray[i + 1].StartsWith(@"-"))
                    {
                        yield return new ValueTuple<string, string>(argsArray[i], null);
                        continue;
                    }

                    // The pre-increment consumes the next token as the value, so "-F c" yields
                    // ("-F", "c").
                    yield return new ValueTuple<string, string>(argsArray[i], argsArray[++i]);
                }
            }
        }

        /// <summary>
        /// The logger is looked up on every access rather than cached in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
