/*
 * Finds the bin folder of the newest locally installed MySQL or PostgreSQL server by reading the
 * Windows registry, and validates connection settings such as name, URL, host name and user name.
 * GetDbmsBinPath uses four switch helpers to pick the registry path, subkey prefix and value names
 * for the server type. It then gathers version-to-folder pairs from the matching subkeys. Every
 * validator returns null when the input is acceptable and a localized Resource message otherwise,
 * so callers test the result with string.IsNullOrEmpty. The URL and host checks share the label
 * and IPv4 regex fragments declared at the top.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NLog;
using Tortevik.SqlServerMeta;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Resources;
using Net.Tortevik.DorneDex.Tools;
using System.Text.RegularExpressions;
using System;

namespace DorneDex.App.Context.Model.Connection.Ext
{
    public static class ConnectionExt
    {
        #region Constants
        /// <summary>
        /// One DNS label, matched case-insensitively by its callers. It is either an xn-- punycode
        /// label with 1 to 58 further characters ending in a letter or digit, or 1 to 63 letters,
        /// digits and hyphens. The second form starts and ends with a letter or digit, and the
        /// negative lookahead forbids two hyphens in a row.
        /// </summary>
        private const string SubdomainPattern = @"((xn--[a-z0-9\-]{1,58}[a-z0-9])|([a-z0-9]((\-(?!\-)|[a-z0-9]){0,61}[a-z0-9])?))";
        private const string IpAddressPattern = @"(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])";

        /// <summary>
        /// Appended to an installation's base directory to form the path GetDbmsBinPath returns.
        /// </summary>
        public const string BinFolderName = "bin";

        /// <summary>
        /// Registry location and value names read under HKEY_LOCAL_MACHINE for MySQL. Subkeys whose
        /// names start with MyInstallationRegistryKeyStart, compared ignoring case, are treated as
        /// installations.
        /// </summary>
        public const string MyInstallationsRegisrtyPath = @"SOFTWARE\WOW6432Node\MySQL AB";
        public const string MyInstallationRegistryKeyStart = "MySQL Server";
        public const string MyVersionRegistryValue = "Version";
        public const string MyBaseDirectoryRegistryValue = "Location";

        /// <summary>
        /// PostgreSQL counterparts of the MySQL constants above, chosen by the same switch helpers.
        /// </summary>
        public const string PgInstallationsRegisrtyPath = @"SOFTWARE\PostgreSQL\Installations";
        public const string PgInstallationRegistryKeyStart = "postgresql-";
        public const string PgVersionRegistryValue = "CLT_Version";
        public const string PgBaseDirectoryRegistryValue = "Base Directory";
        #endregion

        #region Static properties
        /// <summary>
        /// Resolves the logger on every access, so GetDbmsBinPath reads it once into a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
        #endregion
        
        #region Static methods

        #region GetDbmsBinPath
        /// <summary>
        /// Returns the bin folder of the highest-versioned installation of the given server type.
        /// It returns null when the key is absent, no subkey matches, no entry yields a parsable
        /// version and base directory, or any exception occurs. For example, entries with versions
        /// 9.6 and 12.1 make the result the 12.1 base directory plus "bin".
        /// </summary>
        public static string GetDbmsBinPath(this ServerType serverType)
        {
            var log = Log;
            log.Debug("{0}. ServerType: \"{1}\"", nameof(GetDbmsBinPath), serverType);

            try
            {
                var installationsRegisrtyPath = GetInstallationsRegisrtyPath(serverType);

                // OpenSubKey returns null rather than throwing when the key does not exist, and
                // the next check turns that into a null result. An unsupported server type throws
                // from the helper above and ends in the catch block.
                using (var installationsKey = Registry.LocalMachine.OpenSubKey(installationsRegisrtyPath))
                {
                    if (installationsKey == null)
                    {
                        log.Debug("{0}. Registry key not found. Key: \"{1}\"", 
                            nameof(GetDbmsBinPath), installationsRegisrtyPath);
                        return null;
                    }

                    var installationRegistryKeyStart = GetInstallationRegistryKeyStart(serverType);
                    
                    // Keeps only subkeys whose names start with the per-server prefix, ignoring
                    // case.
                    var installationSubkeys = installationsKey.GetSubKeyNames()
                        .Where(x => x.StartsWith(installationRegistryKeyStart, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                    if (installationSubkeys.Length == 0)
                    {
                        log.Debug("{0}. Installations not found", nameof(GetDbmsBinPath));
                        return null;
                    }

                    var versionRegistryValue = GetVersionRegistryValue(serverType);
                    var installationLocationRegistryValue = GetInstallationLocationRegistryValue(serverType);

                    // Keyed by parsed version so the newest can be chosen afterwards. If two
                    // entries report an equal version, the one read later overwrites the earlier
                    // one.
                    var versionToPathMap = new Dictionary<Version, string>(installationSubkeys.Length);
                    
                    foreach (var installationSubkeyName in installationSubkeys)
                    {
                        log.Debug("{0}. Checking the installation item. Key: \"{1}\"",
                            nameof(GetDbmsBinPath), installationSubkeyName);
                        
                        using (var installationKey = installationsKey.OpenSubKey(installationSubkeyName))
                        {
                            // Each skipped entry is only logged, so one unreadable or malformed
                            // entry does not end the search over the others.
                            if (installationKey == null)
                            {
                                log.Warn("{0}. The installation item is null. Key: \"{1}\"",
                                    nameof(GetDbmsBinPath), installationSubkeyName);
                                continue;
                            }
                            
                            var stringVersion = installationKey.GetValue(versionRegistryValue) as string;
                            if (string.IsNullOrEmpty(stringVersion))
                            {
                                log.Warn("{0}. String version of installation not found. Key: \"{1}\"",
                                    nameof(GetDbmsBinPath), versionRegistryValue);
                                continue;
                            }

                            Version version;
                            // Version.Parse needs at least major and minor parts, so a value such
                            // as "10" or one with a text suffix throws here. Such an entry is
                            // logged and skipped.
                            try
                            {
                                version = Version.Parse(stringVersion);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex, "{0}. Can not parse string version of installation. Key: \"{1}\"; Value: \"{2}\"",
                                    nameof(GetDbmsBinPath), installationKey, stringVersion);
                                continue;
                            }
                            
                            if (version != null)
                            {
                                var basePath = installationKey.GetValue(installationLocationRegistryValue) as string;
                                if (string.IsNullOrEmpty(basePath))
                                {
                                    log.Warn("{0}. Base directory registry value not found. Key: \"{1}\"; Value: \"{2}\"",
                                        nameof(GetDbmsBinPath), installationSubkeyName, installationLocationRegistryValue);
                                    continue;
                                }

                                // Path.Combine inserts a separator only when the base directory
                                // does not already end with one.
                                var binPath = Path.Combine(basePath, BinFolderName);

                                log.Debug("{0}. Found PostreSQL installation. Version: \"{1}\"; BinFolder: \"{2}\"",
                                    nameof(GetDbmsBinPath), version, binPath);
                                versionToPathMap[version] = binPath;
                            }
                        }
                    }

                    // Orders by version with the highest first; FirstOrDefault yields null when no
                    // entry was usable.
                    return versionToPathMap
                        .OrderByDescending(x => x.Key)
                        .Select(x => x.Value)
                        .FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as null, the same as the not-found cases, so
                // callers never see an exception from this method.
                log.Error(e, nameof(GetDbmsBinPath));
                return null;
            }
        }

        /// <summary>
        /// These four helpers map each of the two supported server types to its constant. Any other
        /// type throws InvalidOperationException, which GetDbmsBinPath catches.
        /// </summary>
        private static string GetInstallationsRegisrtyPath(ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.MySqlServer:
                    return MyInstallationsRegisrtyPath;
                
                case ServerType.PostgreSql:
                    return PgInstallationsRegisrtyPath;
                
                default:
                    throw new System.InvalidOperationException(
                        $"Server type is not supported: \"{serverType}\". Class: \"{typeof(ConnectionExt)}\".");
            }
        }

        private static string GetInstallationRegistryKeyStart(ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.MySqlServer:
                    return MyInstallationRegistryKeyStart;
                
                case ServerType.PostgreSql:
                    return PgInstallationRegistryKeyStart;
                
                default:
                    throw new System.InvalidOperationException(
                        $"Server type is not supported: \"{serverType}\". Class: \"{typeof(ConnectionExt)}\".");
            }
        }

        private static string GetVersionRegistryValue(ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.MySqlServer:
                    return MyVersionRegistryValue;
                
                case ServerType.PostgreSql:
                    return PgVersionRegistryValue;
                
                default:
                    throw new System.InvalidOperationException(
                        $"Server type is not supported: \"{serverType}\". Class: \"{typeof(ConnectionExt)}\".");
            }
        }

        private static string GetInstallationLocationRegistryValue(ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.MySqlServer:
                    return MyBaseDirectoryRegistryValue;
                
                case ServerType.PostgreSql:
                    return PgBaseDirectoryRegistryValue;
                
                default:
                    throw new System.InvalidOperationException(
                        $"Server type is not supported: \"{serverType}\". Class: \"{typeof(ConnectionExt)}\".");
            }
        }
        #endregion
        
        #region Connection validation
        /// <summary>
        /// Accepts any name that is not null, empty or whitespace; the error message includes the
        /// server type's display text.
        /// </summary>
        internal static string ValidateConnectionName(EnumModel<ServerType> serverType, string connectionName)
        {
            return string.IsNullOrWhiteSpace(connectionName)
                ? string.Format(Resource.ConnectionNameEmpty_Error1, serverType.DisplayText)
                : null;
        }
        
        internal static string ValidateConnectionUrl(EnumModel<ServerType> serverType, string url)
        {
            url = url.ReplaceBlockComment()?.Trim();
            if (string.IsNullOrEmpty(url))
            {
                return string.Format(Resource.ConnectionUrlEmpty_Error1, serverType.DisplayText);
            }

            // Case-insensitive whole-string match. It requires http or https, then localhost, an
            // IPv4 address or a name of at least two labels. After that come an optional port that
            // cannot start with 0, optional path segments from a limited character set, an
            // optional trailing slash, and an optional query or fragment starting with ? or #. A
            // single-label host other than localhost therefore fails here, although
            // ValidateHostName accepts it.
            if (Regex.IsMatch(url, 
                $@"^https?:\/\/(localhost|{IpAddressPattern}|({SubdomainPattern}\.)+{SubdomainPattern})(:[1-9][0-9]*)?(\/[a-z0-9\.\-_!%\(\)~']+)*\/?([\?\#].*)?$", RegexOptions.IgnoreCase))
            {
                return null;
            }

            return string.Format(Resource.ConnectionInvalidUrl_Error1, serverType.DisplayText);
        }
        
        /// <summary>
        /// A name of one or more labels, or an IPv4 address, each anchored to the whole string;
        /// ValidateHostName materializes the sequence.
        /// </summary>
        private static IEnumerable<string> GetHostNameValidationRegexes()
        {
            yield return $@"^({SubdomainPattern}\.)*{SubdomainPattern}$"; // host
            yield return $@"^{IpAddressPattern}$"; // ip4
        }
        
        /// <summary>
        /// Returns null if the trimmed host matches either pattern, otherwise the invalid-host
        /// message. Null or empty input gets the empty-host message instead.
        /// </summary>
        internal static string ValidateHostName(string hostName)
        {
            hostName = hostName.ReplaceBlockComment()?.Trim();
            if (string.IsNullOrEmpty(hostName))
            {
                return Resource.ConnectionHostEmpty_Error;
            }
            
            var regexes = GetHostNameValidationRegexes().ToArray();
            return regexes.Any(x => Regex.IsMatch(hostName, x, RegexOptions.IgnoreCase)) ? null : Resource.ConnectionInvalidHost_Error;
        }
        
        /// <summary>
        /// Same whitespace rule as ValidateConnectionName, but the message does not name a server
        /// type.
        /// </summary>
        internal static string ValidateUserName(string userName)
        {
            return string.IsNullOrWhiteSpace(userName) ? Resource.ConnectionUserNameEmpty_Error : null;
        }
        #endregion
        #endregion
    }
}
