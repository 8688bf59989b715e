namespace DorneDex.Job.PostgreSql.Helper
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Net.Tortevik.DorneDex.Tools;
    using DorneDex.Data.Common.Meta;
    using DorneDex.Job.PostgreSql.Impl;

    /// <summary>
    /// Описание параметров для взаимодействия с psql командной строкой
    /// </summary>
    /// <example>
    ///  http://www.postgresql.org/docs/9.2/static/app-psql.html.
    ///  http://www.postgresql.org/docs/9.2/static/app-pgdump.html
    /// </example>
    public static class PostgreSqlCommandLineArgumentHelper
    {
        /// <summary>Разделитель аргументов командной строки.</summary>
        private const string TABULATION = " ";

        #region параметры подключения к postgre.

        /// <summary>параметр подключения Имя хоста.</summary>
        private const string HostNameParameter = "--host=\"{0}\"";

        /// <summary>параметр подключения номер порта.</summary>
        private const string PortNumberParameter = "--port={0}";

        /// <summary>
        /// параметр подключения Пользователя.
        /// </summary>
        private const string UserParameter = "--username=\"{0}\"";

        /// <summary> параметр подключения Имя БД.</summary>
        private const string DbNameParameter = "--dbname=\"{0}\"";

        #endregion

        #region параметры для команд Raw psql.EXE postgre SQL methods

        /// <summary>
        /// Restoration
        ///  http://www.postgresql.org/docs/9.2/static/app-psql.html.
        /// </summary>
        private const string FileParameter = "--file=\"{0}\"";

        #endregion

        /// <summary>
        /// Команда общая для подключения к серверу. хост:порт@имяюзверя. Имя базы безусловно тоже присутствует.
        /// </summary>
        /// <param name="hostName">
        /// The host name.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="dbName">
        /// The database name.
        /// </param>
        /// <returns>
        /// Строка подключения.
        /// </returns>
        internal static StringBuilder GetCommandConnectionArgs(string hostName, ushort port, string userName, string dbName)
        {
            var r = new StringBuilder();
            // Only the host name is passed through StringTools.ReplaceBlockComment, and that
            // happens before escaping.
            r.AppendFormat(HostNameParameter, EscapeQuotedArgument(StringTools.ReplaceBlockComment(hostName))).Append(TABULATION);
            // The port is a ushort holding digits only, so it is neither quoted nor escaped.
            r.AppendFormat(PortNumberParameter, port).Append(TABULATION);
            r.AppendFormat(UserParameter, EscapeQuotedArgument(userName)).Append(TABULATION);
            r.AppendFormat(DbNameParameter, EscapeQuotedArgument(dbName));

            return r;
        }

        internal static string GetForRestoreByPlain(PostgreSqlConnectionInfo postgreConnection, string dbName, string dumpFile)
        {
            return
                GetCommandConnectionArgs(postgreConnection.Server, postgreConnection.Port, postgreConnection.Login, dbName)
                    .Append(TABULATION)
                    .AppendFormat(FileParameter, EscapeQuotedArgument(dumpFile)).ToString();
        }

        /// <summary>
        /// Unlike GetForRestoreByPlain, the dump file goes last as a positional argument with no
        /// --file option.
        /// </summary>
        internal static string GetForRestore(PostgreSqlConnectionInfo postgreConnection, string dbName, string dumpFile)
        {
            return
                GetCommandConnectionArgs(postgreConnection.Server, postgreConnection.Port, postgreConnection.Login, dbName)
                    .Append(TABULATION)
                    // http://postgresql.org.ru/forums/viewtopic.php?id=1307
                .AppendFormat(" \"{0}\"", EscapeQuotedArgument(dumpFile)).ToString();
        }

        /// <summary>
        /// строка для запуска psql.exr с выводом HTML.
        /// </summary>
        /// <param name="hostName">
        /// The host name.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="login">
        /// The login.
        /// </param>
        /// <param name="dbName">
        /// The database name.
        /// </param>
        /// <returns>
        /// Строка подключения.
        /// </returns>
        public static string GetPsqlExecuteTemplate(string hostName, ushort port, string login, string dbName)
        {
            // The literal {0} is left in the result for the caller to fill with the SQL command
            // through string.Format, and --html asks psql for HTML output.
            return GetCommandConnectionArgs(hostName, port, login, dbName).Append(" -c \"{0}\" --html ").ToString();
        }

        /// <summary>
        /// Получить строку командной строки для запуска селекта или иной комнады SQL.
        /// </summary>
        /// <param name="connectionInfo">
        /// The connection info.
        /// </param>
        /// <param name="dbName">
        /// The database name.
        /// </param>
        /// <returns>
        /// Строка конекта.
        /// </returns>
        public static string GetPsqlExecuteTemplate(PostgreSqlConnectionInfo connectionInfo, string dbName)
        {
            // not @"" - because will be add. then added command to execute by sql
            return GetPsqlExecuteTemplate(connectionInfo.Server, connectionInfo.Port, connectionInfo.Login, dbName);
        }

        /// <summary>
        /// Формирование промежуточной строки для запуска psql.
        /// </summary>
        /// <param name="connectionInfo">
        /// The connection info.
        /// </param>
        /// <param name="dbName">
        /// The database name.
        /// </param>
        /// <returns>
        /// строка запуска
        /// </returns>
        internal static string GetPsqlExecFileTemplate(PostgreSqlConnectionInfo connectionInfo, string dbName)
        {
            // The literal {0} is a placeholder for a script path filled in later, and that path is
            // not escaped here.
            return GetCommandConnectionArgs(connectionInfo.Server, connectionInfo.Port, connectionInfo.Login, dbName)
                .Append(" -f \"{0}\"")
                .ToString();
        }

        /// <summary>
        /// Формирование строки аргументов для запуска дампинга.
        /// </summary>
        /// <param name="connectionInfo">
        /// The postgre connection.
        /// </param>
        /// <param name="dbname">
        /// The dbname.
        /// </param>
        /// <param name="postgreBackupOptions">
        /// The postgre backup options.
        /// </param>
        /// <returns>
        /// Строка аргументов.
        /// </returns>
        internal static string GetArgsForDump(PostgreSqlConnectionInfo connectionInfo, string dbname, PostgreSqlBackupOptions postgreBackupOptions)
        {
            StringBuilder r = GetCommandConnectionArgs(connectionInfo.Server, connectionInfo.Port, connectionInfo.Login, dbname);
            // Custom arguments are appended verbatim and unescaped, with separators on both sides.
            if (!string.IsNullOrEmpty(postgreBackupOptions.CustomArguments))
            {
                r.Append(TABULATION).Append(postgreBackupOptions.CustomArguments).Append(TABULATION);
            }

            // ApplyAttribytes receives the text built so far, including any custom arguments, and
            // its result is appended after them.
            r.Append(CliParameterAttribute.ApplyAttribytes(r.ToString(), postgreBackupOptions, StringComparison.CurrentCulture));
            return r.ToString();
        }

        /// <summary>
        /// Экранирование значения, подставляемого внутрь кавычек в командной строке.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// Экранированное значение.
        /// </returns>
        private static string EscapeQuotedArgument(string value)
        {
            // Null or empty is returned unchanged, and AppendFormat renders either as nothing, so
            // the argument becomes an empty quoted value such as --dbname="".
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Backslashes that come right before a quote are doubled and the quote gets its own
            // backslash, following the usual Windows command-line parsing rules, so the value
            // stays one argument. For example, a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote that the
            // format string adds. For example, C:\dump\ becomes C:\dump\\, giving "C:\dump\\".
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }
    }
}
