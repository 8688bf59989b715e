/*
 * Holds fixed names for the MySQL command-line tools and builds full paths to those tools. One
 * public overload asks MySqlHelper.GetMySqlBinFolder to pick the bin folder from the connection.
 * The other takes an explicit folder and falls back to DBMS/MySQL-8.0.36 beside the entry assembly
 * when that folder is null or empty. In both cases the tool file name is appended last.
 */
using System.IO;
using System.Reflection;
using Tortevik.NET.DorneDex.Job.MySql.Helpers;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;

namespace Tortevik.NET.DorneDex.Job.MySql.Def
{
    public static class MySqlDef
    {
        public const string MySqlPasswordEnvVarName = "MYSQL_PWD";
        /// <summary>
        /// The value is one comma-separated string rather than a collection, so checking a single
        /// schema name against it means splitting on commas first.
        /// </summary>
        public const string SystemDb = "performance_schema,mysql,information_schema,sys";
        public const string SelectDatabasesSqlStatement = "SHOW DATABASES;";
        public const string DefaultDatabase = "mysql";
        public const string MySqlDumpProgram = "mysqldump.exe";
        public const string MySqlBinLogProgram = "mysqlbinlog.exe";
        public const string MySqlProgram = "mysql.exe";
        public const string DbmsFolder = "DBMS";
        public const string DefaultMySQLFolder = "MySQL-8.0.36";

        public const bool PasswordInEnv = false;

        /// <summary>
        /// Get path to the MySql tool
        /// </summary>
        /// <param name="mySqlConnection">MySqlConnectionInformation instance</param>
        /// <param name="fileName">File name of the MySql tool</param>
        /// <returns>Path to the tool</returns>
        public static string GetMySqlToolsPath(MySqlConnectionInfo mySqlConnection, string fileName)
        {
            Log.Debug("{0}. Begin. MySqlConnection: \"{1}\"; FileName: \"{2}\".", nameof(GetMySqlToolsPath), mySqlConnection, fileName);

            // Folder selection is delegated to the helper, including any version query against the
            // server, and only the file name is combined here.
            var mySqlToolsPath = Path.Combine(MySqlHelper
                .GetMySqlBinFolder(mySqlConnection), fileName);

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetMySqlToolsPath), mySqlToolsPath);

            return mySqlToolsPath;
        }

        /// <summary>
        /// Get path to the MySql tool
        /// </summary>
        /// <param name="pathToBinFolder">Path to the binary folder</param>
        /// <param name="fileName">File name of the MySql tool</param>
        /// <returns>Path to the tool</returns>
        public static string GetMySqlToolsPath(string pathToBinFolder, string fileName)
        {
            Log.Debug("{0}. Begin. PathToBinFolder: \"{1}\"; FileName: \"{2}\".", nameof(GetMySqlToolsPath), pathToBinFolder, fileName);

            // The private overload below resolves the folder, and this overload only appends the
            // file name.
            var mySqlToolsPath = Path.Combine(GetMySqlToolsPath(pathToBinFolder), fileName);

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetMySqlToolsPath), mySqlToolsPath);

            return mySqlToolsPath;
        }

        /// <summary>
        /// Returns a folder, not a tool path. It returns the given folder, or DBMS/MySQL-8.0.36
        /// under the entry assembly's directory. Example: an empty pathToBinFolder with the
        /// executable in C:\App gives C:\App\DBMS\MySQL-8.0.36.
        /// </summary>
        private static string GetMySqlToolsPath(string pathToBinFolder)
        {
            Log.Debug("{0}. Begin. PathToBinFolder: \"{1}\".", nameof(GetMySqlToolsPath), pathToBinFolder);

            // With no entry assembly the location is null, Path.GetDirectoryName(null) returns
            // null, and the current working directory is used instead.
            string mySqlTopProcessFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) ?? Directory.GetCurrentDirectory();

            var defaultRootDir = Path.Combine(mySqlTopProcessFolder, DbmsFolder, DefaultMySQLFolder);
            string rootDir = string.IsNullOrEmpty(pathToBinFolder)
                ? defaultRootDir
                : pathToBinFolder;

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetMySqlToolsPath), rootDir);

            return rootDir;
        }

        /// <summary>
        /// Looked up on every access instead of being cached in a field.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
    }
}
