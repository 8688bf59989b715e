/*
 * Builds the argument strings passed to the mysql and mysqldump command-line clients. Each public
 * builder starts with ApplyConnectionArguments, which writes host, port, user and, unless
 * passInEnv is set or the password is empty, the password. The builder then adds its own timeout,
 * output, database, execute or input fragments. The overloads that take a MySqlConnectionInfo
 * choose the endpoint: localhost and SshMappedPort when UseSsh is set, otherwise ServerHost and
 * ServerPort. Values placed inside double quotes (user, password, database name) go through
 * EscapeQuoted first.
 */
using System.Text;
using Net.Tortevik.DorneDex.Tools;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Connection
{
    public static class MySqlCliArgsHelper
    {
        /// <summary>
        /// Host and port are written unquoted, while user, password and database names sit inside
        /// double quotes, which is why only those values are escaped.
        /// </summary>
        private const string HostNameParameter             = @"--host {0}";
        private const string PortNumberParameter           = @"--port {0}";
        private const string UserParameter                 = @"--user ""{0}""";
        private const string PasswordParameter             = @"--password=""{0}""";
        private const string HtmlOutputTypeParameter       = @"--html";
        private const string ExecuteParameter              = @"--execute ""<Sql statement>""";
        private const string DbNameTemplateDump            = @"--databases ""{0}""";
        private const string DbNameTemplate                = @"""{0}""";
        private const string ConnectionTimeoutParameter    = @"--connect-timeout {0}";

        /// <summary>
        /// Escapes a value for use between double quotes under the Windows command-line parsing
        /// rule. A run of backslashes is kept as is unless a quote follows it; in that case the run
        /// is doubled and one more backslash escapes the quote. Example: a\"b becomes a\\\"b (three
        /// backslashes, then the quote). Null and empty input are returned unchanged.
        /// </summary>
        internal static string EscapeQuoted(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var result = new StringBuilder();
            // Length of the current backslash run; the backslashes are held back until the next
            // character shows whether they come before a quote.
            var backslashes = 0;
            foreach (var c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    result.Append('\\', backslashes * 2 + 1).Append('"');
                }
                else
                {
                    result.Append('\\', backslashes).Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote added by
            // the format string: dir\ becomes dir\\, and the argument parses back to dir\.
            result.Append('\\', backslashes * 2);
            return result.ToString();
        }

        /// <summary>
        /// Every fragment is followed by a space, so every builder's output ends with a trailing
        /// space. Example: host db1, port 3306, user root, password secret and passInEnv false give
        /// --host db1 --port 3306 --user "root" --password="secret" .
        /// </summary>
        private static void ApplyConnectionArguments(StringBuilder stringBuilder, string hostName, ushort port, string userName, string password, bool passInEnv)
        {
            stringBuilder
                .AppendFormat(HostNameParameter, StringTools.ReplaceBlockComment(hostName)).Append(" ");
            stringBuilder
                .AppendFormat(PortNumberParameter, port).Append(" ");
            stringBuilder
                .AppendFormat(UserParameter, EscapeQuoted(userName)).Append(" ");
            if (!passInEnv && !string.IsNullOrEmpty(password))
            {
                stringBuilder
                    .AppendFormat(PasswordParameter, EscapeQuoted(password)).Append(" ");
            }
        }

        /// <summary>
        /// With UseSsh set, the client connects to localhost on SshMappedPort, the local end of the
        /// tunnel that OpenMySqlConnection opens, and not directly to ServerHost and ServerPort.
        /// </summary>
        public static string GetMySqlCommandQueryTemplate(MySqlConnectionInfo connectionInfo, string dbName,
            bool passInEnv)
        {
            return GetMySqlCommandQueryTemplate(connectionInfo.UseSsh ? "localhost" : connectionInfo.ServerHost,
                connectionInfo.UseSsh ? connectionInfo.SshMappedPort : connectionInfo.ServerPort,
                connectionInfo.Username, connectionInfo.Password, dbName, passInEnv, connectionInfo.Timeout);
        }

        public static string GetMySqlCommandWithoutQueryTemplate(MySqlConnectionInfo connectionInfo,
            string dbName, bool passInEnv)
        {
            return GetMySqlCommandWithoutQueryTemplate(connectionInfo.UseSsh ? "localhost" : connectionInfo.ServerHost,
                connectionInfo.UseSsh ? connectionInfo.SshMappedPort : connectionInfo.ServerPort,
                connectionInfo.Username, connectionInfo.Password, dbName, passInEnv, connectionInfo.Timeout);
        }

        /// <summary>
        /// Output is the connection arguments, then --html, then the timeout in seconds, then the
        /// --execute fragment last, e.g. ... --html --connect-timeout 30 --execute "&lt;Sql
        /// statement&gt;" .
        /// </summary>
        public static string GetMySqlCommandQueryTemplate(string hostName, ushort port, string userName, string password, string dbName,
            bool passInEnv, int timeout)
        {
            var stringBuilder = new StringBuilder();
            ApplyConnectionArguments(stringBuilder, hostName, port, userName, password, passInEnv);

            stringBuilder
                .AppendFormat(HtmlOutputTypeParameter).Append(" ");
            stringBuilder
                .AppendFormat(ConnectionTimeoutParameter, timeout).Append(" ");
            stringBuilder
                .Append(ExecuteParameter).Append(" ");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same sequence as the query template but without --html.
        /// </summary>
        public static string GetMySqlCommandWithoutQueryTemplate(string hostName, ushort port, string userName, string password, string dbName,
            bool passInEnv, int timeout)
        {
            var stringBuilder = new StringBuilder();
            ApplyConnectionArguments(stringBuilder, hostName, port, userName, password, passInEnv);

            stringBuilder
                .AppendFormat(ConnectionTimeoutParameter, timeout).Append(" ");
            stringBuilder
                .Append(ExecuteParameter).Append(" ");

            return stringBuilder.ToString();
        }

        public static string GetMySqlCommandImportTemplate(MySqlConnectionInfo connectionInfo, string dbName,
            bool passInEnv)
        {
            return GetMySqlCommandImportTemplate(connectionInfo.UseSsh ? "localhost" : connectionInfo.ServerHost, connectionInfo.UseSsh ? connectionInfo.SshMappedPort : connectionInfo.ServerPort,
                connectionInfo.Username, connectionInfo.Password, dbName, passInEnv, connectionInfo.Timeout);
        }

        /// <summary>
        /// When dbName is non-empty it is written as a quoted positional argument, so the input
        /// runs against that database. The string ends with the input-redirection fragment and has
        /// no trailing space.
        /// </summary>
        public static string GetMySqlCommandImportTemplate(string hostName, ushort port, string userName, string password, string dbName,
            bool passInEnv, int timeout)
        {
            var stringBuilder = new StringBuilder();
            ApplyConnectionArguments(stringBuilder, hostName, port, userName, password, passInEnv);

            stringBuilder
                .AppendFormat(ConnectionTimeoutParameter, timeout).Append(" ");

            if (!string.IsNullOrEmpty(dbName))
            {
                stringBuilder
                    .AppendFormat(DbNameTemplate, EscapeQuoted(dbName)).Append(" ");
            }

            stringBuilder
                .Append("< \"<file path>\"");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the StringBuilder, not a string, so the caller can keep appending arguments.
        /// With noCreateDb the name is a plain positional argument. Otherwise it goes through
        /// --databases, which makes mysqldump write CREATE DATABASE and USE statements into the
        /// dump. An empty dbName adds no database argument.
        /// </summary>
        public static StringBuilder GetMySqlDumpCliArgs(string hostName, ushort port, string userName, string password, string dbName,
            bool passInEnv, bool noCreateDb, int timeout)
        {
            var stringBuilder = new StringBuilder();
            ApplyConnectionArguments(stringBuilder, hostName, port, userName, password, passInEnv);

            if (!string.IsNullOrEmpty(dbName))
            {
                if (noCreateDb)
                {
                   stringBuilder.AppendFormat(DbNameTemplate, EscapeQuoted(dbName)).Append(" ");
                }
                else
                {
                    stringBuilder.AppendFormat(DbNameTemplateDump, EscapeQuoted(dbName)).Append(" ");
                }
            }

            return stringBuilder;
        }
    }
}
