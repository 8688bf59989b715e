/*
 * Chooses which bundled MySQL client-tools folder under DBMS, beside the entry assembly, to use
 * for a connection. GetMySqlBinFolder checks in order: an explicit PathToBinFolder, the
 * UseDefaultBinFolderOnly flag, whether any MySql-* folders exist, and whether the server is
 * MariaDB. Only after those checks does it match folder versions against the server version.
 * GetMySqlVersion gets that version string through the connection's database operations. It forces
 * the default folder for that one call, so resolving tools for the query does not call back into
 * the version lookup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers
{
    /// <summary>
    /// MySQL helper
    /// </summary>
    
    /// <seealso cref="Object" />
    internal static class MySqlHelper
    {
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the MySQL binary folder.
        /// </summary>
        /// <param name="connection">The MySQL connection.</param>
        /// <returns>Path to the MySQL binary folder.</returns>
        public static string GetMySqlBinFolder(MySqlConnectionInfo connection)
        {
            Log.Debug("{0}. Begin. Connection: \"{1}\".", nameof(GetMySqlBinFolder), connection);

            if (!string.IsNullOrEmpty(connection.PathToBinFolder))
            {
                Log.Debug("{0}. Return: \"{1}\". Path to binary folder specified at the connection settings.",
                          nameof(GetMySqlBinFolder), connection.PathToBinFolder);
                return connection.PathToBinFolder;
            }

            string mySqlTopProcessFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) ?? Directory.GetCurrentDirectory();

            if (connection.UseDefaultBinFolderOnly)
            {
                var defaultFolder = Path.Combine(mySqlTopProcessFolder, "DBMS", "MySQL-8.0.36");
                Log.Debug("{0}. Return: \"{1}\". Use default binary folder only.", nameof(GetMySqlBinFolder),
                    defaultFolder);
                return defaultFolder;
            }

            string dbmsFolder = Path.Combine(mySqlTopProcessFolder, "DBMS");
            // On Windows the search pattern ignores case, so a folder named MySQL-8.0.36 also
            // matches MySql-*.
            string[] mySqlFolders = Directory.GetDirectories(dbmsFolder, "MySql-*", SearchOption.TopDirectoryOnly);

            // With no candidate folders, the default path is returned without querying the server.
            if (mySqlFolders.Length == 0)
            {
                string defaultFolder = Path.Combine(dbmsFolder, "MySQL-8.0.36");
                Log.Debug("{0}. Return: \"{1}\". MySQL binary folder with a specified version not found.",
                          nameof(GetMySqlBinFolder), defaultFolder);
                return defaultFolder;
            }

            // This queries the server, which is why all the checks that need no server round trip
            // come before it.
            var (myVersion, engine) = GetMySqlVersion(connection);
            Log.Debug("{0}. MySQL version: \"{1}\"; MySQL engine: \"{2}\".", nameof(GetMySqlBinFolder), myVersion, engine);

            if (engine == MySqlEngine.MariaDB)
            {
                string defaultFolder = Path.Combine(dbmsFolder, "MySQL-8.0.36");
                Log.Debug("{0}. Return: \"{1}\". Use default binaries for MariaDB.", nameof(GetMySqlBinFolder), defaultFolder);
                return defaultFolder;
            }

            var orderedFolders = mySqlFolders
                .Select(x =>
                {
                    Version version;
                    // The folder name after the prefix must parse as a Version, so MySql-5.7.44
                    // gives 5.7.44. A name such as MySql-latest fails to parse and is filtered
                    // out.
                    bool success = Version.TryParse(Path.GetFileName(x)?.Substring("MySql-".Length), out version);

                    if (!success)
                        return null;

                    return new { Folder = x, Version = version };
                })
                .Where(x => x != null)
                .OrderBy(x => x.Version)
                .ToArray();

            // Picks the highest folder version that is not above the server version. Example: with
            // folders 5.7.44 and 8.0.36, server 8.0.20 gives 5.7.44 and server 9.1.0 gives 8.0.36.
            var matchTag = orderedFolders.LastOrDefault(x => x.Version <= myVersion);
            // Reached when the server is older than every folder, e.g. 5.6.0 against 5.7.44 and
            // 8.0.36. The oldest folder, 5.7.44, is then used.
            if (matchTag == null && orderedFolders.Length > 0)
            {
                matchTag = myVersion <= orderedFolders.First().Version
                    ? orderedFolders.First()
                    : orderedFolders.Last();
            }

            // matchTag is null here only when no folder name parsed as a version.
            string folder = matchTag?.Folder ?? Path.Combine(dbmsFolder, "MySQL-8.0.36");

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetMySqlBinFolder), folder);

            return folder;
        }

        /// <summary>
        /// Returns the numeric part before the first dash and whether any dash-separated part
        /// equals MariaDB. Example: "(10.11.6-MariaDB-log)" gives 10.11.6 and MariaDB, while
        /// "8.0.36" gives 8.0.36 and Unknown. new Version throws when the first part lacks a minor
        /// number or contains letters.
        /// </summary>
        private static (Version Version, MySqlEngine Engine) GetMySqlVersion(MySqlConnectionInfo connection)
        {
            // Because of recursive calling
            bool? useOnlyDefaultBinFolder = string.IsNullOrEmpty(connection.PathToBinFolder)
                ? connection.UseDefaultBinFolderOnly
                : default(bool?);
            connection.UseDefaultBinFolderOnly = true;
            string versionInfo;
            try
            {
                versionInfo = connection.DatabaseOperations.GetShortVersionInfo();
            }
            finally
            {
                // Runs in finally, so the saved flag comes back even when the version query
                // throws.
                if (useOnlyDefaultBinFolder.HasValue)
                    connection.UseDefaultBinFolderOnly = useOnlyDefaultBinFolder.Value;
            }

            versionInfo = versionInfo.Trim('(', ')');
            string[] chunks = versionInfo.Split('-');
            if (chunks.Length == 0)
            {
                throw new InvalidOperationException("Failed to read MySQL version from the string: \"" + versionInfo + "\".");
            }

            Version version = new Version(chunks[0]);
            MySqlEngine engine = chunks.Any(x => "MariaDB".Equals(x, StringComparison.OrdinalIgnoreCase))
                ? MySqlEngine.MariaDB
                : MySqlEngine.Unknown;

            return (version, engine);
        }
    }
}
