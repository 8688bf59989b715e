/*
 * Supplies snapshot and export-type settings, and only for the three SQL Server types that
 * implement ISqlServerEngineFeatures: remote, Azure and Amazon RDS. Every other ServerType,
 * including LocalSqlServer, throws InvalidOperationException.
 */
using System;
using Tortevik.SqlServerMeta.ServerFeature;

namespace Tortevik.SqlServerMeta.SqlServerInstanseFeature
{
    public static class SqlServerEngineFeatureFactory
    {
        public static ISqlServerEngineFeatures GetFeatures(ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.RemoteSqlServer:
                    return new RemoteMSSqlServerFeatures();
                case ServerType.AzureSqlServer:
                    return new AzureSqlServerFeatures();
                case ServerType.AmazonRdsSqlServer:
                    return new AmazonRdsSqlServerFeatures();
                default:
                    throw new InvalidOperationException($"SQL Server type is not supported: \"{serverType}\".");
            }
        }
    }
}
