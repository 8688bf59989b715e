/*
 * Maps a ServerType to a new feature object describing that server's backups, and can produce one
 * object per ServerType value. GetAllServerFeatureses walks every enum member except Undefined and
 * passes each one to GetServerFeatures. Because that sequence is lazy, a member that has no case
 * in the switch throws InvalidOperationException only when enumeration reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlServerMeta.ServerFeature
{
    public static class ServerFeaturesFactory
    {
        public static ISqlServerFeatures GetServerFeatures(ServerType serverType)
        {
            // Each call creates a new instance, so callers never share a feature object.
            switch (serverType)
            {
                case ServerType.LocalSqlServer:
                    return new MSSqlServerFeatures();
                case ServerType.AzureSqlServer:
                    return new AzureSqlServerFeatures();
                case ServerType.AmazonRdsSqlServer:
                    return new AmazonRdsSqlServerFeatures();
                case ServerType.RemoteSqlServer:
                    return new RemoteMSSqlServerFeatures();
                case ServerType.MySqlServer:
                    return new MySqlServerFeatures();
                case ServerType.PhpMyAdminServer:
                    return new PhpMyAdminServerFeatures();
                case ServerType.PostgreSql:
                    return new PostgreSqlServerFeatures();
                case ServerType.LocalPostgreSql:
                    return new LocalPostgreSqlServerFeatures();
                default:
                    // Undefined and any value without a case end up here.
                    throw new InvalidOperationException($"Server type is not supported: \"{serverType}\"");
            }
        }

        public static IEnumerable<ISqlServerFeatures> GetAllServerFeatureses()
        {
            // Undefined is filtered out because the switch has no case for it and would throw.
            var values = Enum.GetValues(typeof(ServerType)).Cast<ServerType>().Where(p => p != ServerType.Undefined);
            foreach (var serverType in values)
            {
                yield return GetServerFeatures(serverType);
            }
        }
    }
}
