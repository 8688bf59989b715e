/*
 * Picks the SQL Server type from a server name by looking for the database.windows.net host
 * suffix.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Ext
{
    public static class ServerTypeExt
    {
        public static global::Tortevik.SqlServerMeta.ServerType EvaluateServerType(string server)
        {
            if (string.IsNullOrEmpty(server))
                return global::Tortevik.SqlServerMeta.ServerType.LocalSqlServer;

            // The match is case-insensitive and may sit anywhere in the text, so
            // "x.DATABASE.windows.net,1433" gives AzureSqlServer; every other non-empty name gives
            // LocalSqlServer.
            return server.IndexOf("database.windows.net", StringComparison.InvariantCultureIgnoreCase) >= 0
                ? global::Tortevik.SqlServerMeta.ServerType.AzureSqlServer
                : global::Tortevik.SqlServerMeta.ServerType.LocalSqlServer;
        }
    }
}
