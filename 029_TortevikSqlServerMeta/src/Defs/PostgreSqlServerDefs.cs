/*
 * PostgreSQL defaults: the postgres database name, port 5432, and a script marker for selecting a
 * database.
 */
using System;

namespace Tortevik.SqlServerMeta.Defs
{
    public static class PostgreSqlServerDefs
    {
        public const string SelectDatabaseScriptCommand = "--@psql /c";
        public const string DefaultDbName = "postgres";
        public const UInt16 DefaultPort = 5432;
    }
}
