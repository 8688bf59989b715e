using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools.Timeouts;

// ReSharper disable InconsistentNaming

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
    public static class ConnectionDefs
    {
        const string LocalSqlNode = "LocalSQL";

        /// <summary>
        /// Short timeout in seconds for SQL operations that should rarely take a long time
        /// </summary>
        static int? _localSqlShortTimeout;

        /// <summary>
        /// Long timeout in seconds  for SQL operations that may take a long time
        /// </summary>
        static int? _localSqlLongTimeout;

        /// <summary>
        /// Read once from settings and cached; the default is 180 seconds.
        /// </summary>
        public static int LocalSqlShortTimeout => _localSqlShortTimeout ?? (_localSqlShortTimeout = GetTimeoutMethod(LocalSqlNode, "Short", 180)).Value;

        /// <summary>
        /// Default is 12 hours, 60 * 60 * 12 = 43200 seconds.
        /// </summary>
        public static int LocalSqlLongTimeout => _localSqlLongTimeout ?? (_localSqlLongTimeout = GetTimeoutMethod(LocalSqlNode, "Long", 60 * 60 * 12)).Value;

        /// <summary>
        /// Looks up TimeoutConfiguration/groupName/valueName in the settings file, returning
        /// defaultValue when the key is absent or unreadable.
        /// </summary>
        private static int GetTimeoutMethod(string groupName, string valueName, int defaultValue)
        {
            var key = CustomTimeoutsHelper.CombineNodes("TimeoutConfiguration", groupName, valueName);
            var customTimeoutsHelper = new CustomTimeoutsHelper(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath());
            if (!customTimeoutsHelper.TryGet(key, out int timeout))
                return defaultValue;

            return timeout;
        }

    }
}
