/*
 * Maps a ServerType to a new instance of the matching features class, so callers reach
 * server-specific backup details through ISqlServerFeatures without branching on the type
 * themselves. Every call builds a fresh object, and nothing is cached between calls.
 */
using System;
using Tortevik.SqlServerMeta.ServerFeature;
using Tortevik.SqlServerMeta.ServerFeature.Postgresql;

namespace Tortevik.SqlServerMeta.ServerFeature.Ext
{
    public static class FeatureExt
    {
        public static ISqlServerFeatures GetFeatures(this ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.LocalSqlServer: return new MSSqlServerFeatures();
                case ServerType.AzureSqlServer: return new AzureSqlServerFeatures();
                case ServerType.AmazonRdsSqlServer: return new AmazonRdsSqlServerFeatures();
                case ServerType.RemoteSqlServer: return new RemoteMSSqlServerFeatures();
                case ServerType.MySqlServer: return new MySqlServerFeatures();
                case ServerType.PhpMyAdminServer: return new PhpMyAdminServerFeatures();
                case ServerType.PostgreSql: return new PostgreSqlServerFeatures();
                case ServerType.LocalPostgreSql: return new LocalPostgreSqlServerFeatures();
                // Undefined returns an EmptyServerFeatures object instead of throwing, so an unset
                // type still gives callers something to query.
                case ServerType.Undefined: return new EmptyServerFeatures();
                // Reached for any byte value not listed, such as a cast of 8 or 9; the aliases
                // SqlServer and SqlAzure share values with listed cases and never land here.
                default: throw new InvalidOperationException($"Can't get database server features. Server type is not supported: {serverType}. "
                                                             + $"Converter: {typeof(FeatureExt)}");
            }
        }
    }
}
