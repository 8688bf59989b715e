/*
 * Makes sure the pgpass password file holds the connection's password. SetPgpassConfPassword finds
 * the file through PGPASSFILE or the user's application data folder, creating it when needed, and
 * parses each line into a PgPassConfLine. It then updates the first entry matching host, port and
 * user, or appends a new one, and writes every line back. Lines that were not changed keep their
 * original text, so comments and lines that fail to parse survive the rewrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Helper.Ext;
using DorneDex.Job.PostgreSql.Impl;

namespace DorneDex.Job.PostgreSql.Helper
{
    internal static class PgpassConfHelper
    {
        #region [Private] properties

        private static NLog.Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// One line of the file, holding the fields host:port:database:user:password. Success marks
        /// a line that parsed, and Updated makes Source rebuild the text from the fields.
        /// </summary>
        private class PgPassConfLine
        {
            #region Fields

            public string Host;
            public uint Port;
            public string DbName;
            public string UserName;
            public string Password;
            public bool Success;
            public bool Updated;

            private string _source;

            #endregion

            #region Constructors

            public PgPassConfLine() { }

            /// <summary>
            /// Never throws. Any failure, such as fewer than five fields or a port that isn't an
            /// unsigned integer, leaves empty fields and Success false. For example,
            /// host\:x:5432:db:u:p\:w splits into host:x, 5432, db, u and p:w.
            /// </summary>
            public PgPassConfLine(string source)
            {
                // Split only at a ':' that no backslash escapes, then drop the escapes.
                string[] values = Regex.Split(source, @"(?<=(?<!\\)(?:\\\\)*):").Select(x => Regex.Replace(x, @"\\(.)", "$1")).ToArray();

                Source = source;

                Updated = false;

                try
                {
                    Host = values[0];
                    Port = uint.Parse(values[1]);
                    DbName = values[2];
                    UserName = values[3];
                    Password = values[4];
                    Success = true;
                }
                catch
                {
                    Host = string.Empty;
                    Port = 0;
                    DbName = string.Empty;
                    UserName = string.Empty;
                    Password = string.Empty;
                    Success = false;
                }
            }

            #endregion

            #region Properties

            /// <summary>
            /// Returns the text exactly as it was read until Updated is set. After that the text is
            /// rebuilt from the fields with escaping, so a password a:b is written as a\:b.
            /// </summary>
            public string Source
            {
                get
                {
                    if (Updated)
                    {
                        return string.Format("{0}:{1}:{2}:{3}:{4}", Escape(Host), Port, Escape(DbName), Escape(UserName), Escape(Password));
                    }

                    return _source;
                }
                set => _source = value;
            }

            /// <summary>
            /// Backslashes are doubled before colons are escaped; in the other order, the backslash
            /// added for a colon would be doubled too and would read as a literal backslash
            /// followed by a separator. Null stays null.
            /// </summary>
            private static string Escape(string value)
            {
                return value?.Replace("\\", "\\\\").Replace(":", "\\:");
            }

            #endregion
        }

        #endregion

        #region Methods

        #region SetPgpassConfPassword

        /// <summary>
        /// When the file is read-only, this only logs. Any exception is logged and rethrown. A
        /// matching entry ends up with database * and the current password, so it covers every
        /// database on that server.
        /// </summary>
        internal static void SetPgpassConfPassword(
            PostgreSqlConnectionInfo postgreSqlConnectionInfo
        )
        {
            Log.Debug($"{nameof(SetPgpassConfPassword)}. Begin. PostgreSqlConnectionInfo: \"{postgreSqlConnectionInfo}\".");

            try
            {
                FileInfo pgPassConfFile = GetPgPassConfFile();

                if (!pgPassConfFile.IsReadOnly)
                {
                    var pgPassConfLines = ParsedPgPassConfFile(pgPassConfFile).ToList();

                    // Hosts are compared exactly, letter case included, as the client compares them.
                    PgPassConfLine line = pgPassConfLines.FirstOrDefault(
                        x =>
                            x.Host == postgreSqlConnectionInfo.Server
                            &&
                            x.Port == postgreSqlConnectionInfo.Port
                            &&
                            x.UserName == postgreSqlConnectionInfo.Login
                            &&
                            x.Success
                    );

                    // Only the first match is edited; later duplicates are left as they are.
                    if (line != null)
                    {
                        Log.Debug($"{nameof(SetPgpassConfPassword)}. Connection exists.");

                        // Widening the database to * marks the line for rewriting even if the
                        // password already matches.
                        if (line.DbName != "*")
                        {
                            Log.Debug($"{nameof(SetPgpassConfPassword)}. Update target db.");

                            line.DbName = "*";

                            line.Updated = true;
                        }

                        if (line.Password != postgreSqlConnectionInfo.Password)
                        {
                            Log.Debug($"{nameof(SetPgpassConfPassword)}. Update password.");

                            line.Password = postgreSqlConnectionInfo.Password;

                            line.Updated = true;
                        }
                    }
                    else
                    {
                        // A new entry has no source text, so Updated must be true for Source to
                        // produce its line; otherwise it would be written as an empty line.
                        pgPassConfLines.Add(new PgPassConfLine
                                            {
                                                Port = postgreSqlConnectionInfo.Port,
                                                Password = postgreSqlConnectionInfo.Password,
                                                Success = true,
                                                DbName = "*",
                                                Host = postgreSqlConnectionInfo.Server,
                                                UserName = postgreSqlConnectionInfo.Login,
                                                Updated = true
                                            });
                    }

                    // The file is rewritten even when nothing changed, and unchanged lines
                    // reproduce their original text.
                    WritePgPassConfFile(pgPassConfFile, pgPassConfLines);
                }
                else
                {
                    Log.Debug($"{nameof(SetPgpassConfPassword)}. PgPassConf is readonly.");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"{nameof(SetPgpassConfPassword)}");

                throw;
            }

            Log.Debug($"{nameof(SetPgpassConfPassword)}. Return.");
        }

        /// <summary>
        /// Lines are joined with Environment.NewLine, so the file gets the platform's line endings
        /// and no trailing newline.
        /// </summary>
        private static void WritePgPassConfFile(FileInfo pgPassConfFile, List<PgPassConfLine> lines)
        {
            var log = Log;

            log.Debug($"{nameof(WritePgPassConfFile)}. Begin.");

            try
            {
                File.WriteAllText(
                    pgPassConfFile.FullName,
                    string.Join(Environment.NewLine, lines.Select(line => line.Source))
                );
            }
            catch (Exception e)
            {
                log.Error(e, $"{nameof(WritePgPassConfFile)}");

                throw;
            }

            log.Debug($"{nameof(WritePgPassConfFile)}. Return.");
        }

        #endregion

        /// <summary>
        /// The file is read at once, but the Select is deferred: lines are parsed when the caller
        /// enumerates the result. Enumerating a second time would build fresh objects and lose any
        /// edits, which is why the caller materializes the result once with ToList.
        /// </summary>
        private static IEnumerable<PgPassConfLine> ParsedPgPassConfFile(FileInfo fileInfo)
        {
            var log = Log;

            log.Debug($"{nameof(ParsedPgPassConfFile)}. Begin. {nameof(FileInfo)}: \"{fileInfo.FullName}\".");

            IEnumerable<PgPassConfLine> result;

            try
            {
                result = File.ReadAllLines(fileInfo.FullName).Select(s => new PgPassConfLine(s));
            }
            catch (Exception e)
            {
                log.Error(e, $"{nameof(ParsedPgPassConfFile)}");

                throw;
            }

            log.Debug($"{nameof(ParsedPgPassConfFile)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Uses PGPASSFILE when it is set and non-empty. Otherwise it uses postgresql/pgpass.conf
        /// under the application data folder, the default libpq location on Windows. A missing
        /// folder or file is created empty.
        /// </summary>
        private static FileInfo GetPgPassConfFile()
        {
            var log = Log;

            log.Debug($"{nameof(GetPgPassConfFile)}. Begin");

            FileInfo fileInfo;

            try
            {
                string pgPassFile = Environment.GetEnvironmentVariable("PGPASSFILE");

                log.Debug($"{nameof(GetPgPassConfFile)}. PGPASSFILE.Length: \"{pgPassFile?.Length}\".");

                fileInfo = new FileInfo(string.IsNullOrEmpty(pgPassFile)
                                            ? Path.Combine(
                                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                "postgresql",
                                                "pgpass.conf")
                                            : pgPassFile);

                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }

                if (!fileInfo.Exists)
                {
                    // Create returns an open stream, which is disposed here so the file is
                    // released before it is read. Refresh updates the Exists and IsReadOnly values
                    // cached in the FileInfo.
                    fileInfo.Create().Dispose();

                    fileInfo.Refresh();
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"{nameof(GetPgPassConfFile)}");

                throw;
            }

            log.Debug($"{nameof(GetPgPassConfFile)}. Return: \"{fileInfo}\".");

            return fileInfo;
        }

        #endregion
    }
}
