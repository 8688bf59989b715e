/*
 * Turns serialized connection XML into a typed IDatabaseConnectionInfo chosen by server type.
 * LoadFromXml deserializes the given XML and attaches the credentials id. When no id is given, it
 * asks the local client-content service for the stored connection of that server by name and type.
 * It then deserializes that reply instead and takes its credentials id. ReadFromXml holds the
 * mapping from server type to connection class for both parses.
 */
using System;
using System.Data.SqlClient;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.SqlServerMeta;
using DorneDex.Destination.Provider.Data;
using DorneDex.Job.PostgreSql.Impl;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Factories
{
    public static class DatabaseConnectionFactory
    {
        public static IDatabaseConnectionInfo LoadFromXml(ServerType serverType, long? jobCredentialsId, string xml)
        {
            // Null or empty XML yields null rather than an error, so callers have to handle a null
            // result.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            var connectionInfo = ReadFromXml(serverType, xml);
            
            connectionInfo.JobCredentialsId = jobCredentialsId;

            // The first parse still matters when no id is given, because its Server value is the
            // name sent in the lookup request.
            if (!connectionInfo.JobCredentialsId.HasValue)
            {
                var sqlConnection = LocalChannels.CreateClientContentChannelFactory().UsingF(client =>
                    client.GetSqlConnectionRaw(new JobCredentialsRequest
                    {
                        Name = connectionInfo.Server,
                        ServerType = serverType
                    }));

                // The reply's XML is read with the same server type and replaces the first parse
                // entirely, then the reply's JobCredentialsId is attached in place of the missing
                // one.
                connectionInfo = ReadFromXml(serverType, sqlConnection.SqlConnection);
                connectionInfo.JobCredentialsId = sqlConnection.JobCredentialsId;
            }

            return connectionInfo;
        }

        private static IDatabaseConnectionInfo ReadFromXml(ServerType serverType, string xml)
        {
            IDatabaseConnectionInfo connectionInfo;

            // Unlike JobInfoExt and JobFactory, this switch has no case for LocalPostgreSql or
            // Undefined, so both fall to the default and throw.
            switch (serverType)
            {
                case ServerType.LocalSqlServer:
                    connectionInfo = XDataSerializer.LoadInstance<DatabaseConnectionInfo>(xml);
                    break;
                case ServerType.RemoteSqlServer:
                    connectionInfo = XDataSerializer.LoadInstance<RemoteDatabaseConnectionInfo>(xml);
                    break;
                case ServerType.AzureSqlServer:
                    connectionInfo = XDataSerializer.LoadInstance<AzureDatabaseConnectionInfo>(xml);
                    break;
                case ServerType.AmazonRdsSqlServer:
                    connectionInfo = XDataSerializer.LoadInstance<AmazonRdsDatabaseConnectionInfo>(xml);
                    break;
                case ServerType.MySqlServer:
                    connectionInfo = XDataSerializer.LoadInstance<MySqlConnectionInfo>(xml);
                    break;
                case ServerType.PhpMyAdminServer:
                    connectionInfo = XDataSerializer.LoadInstance<PhpMyAdminConnectionInfo>(xml);
                    break;
                case ServerType.PostgreSql:
                    connectionInfo = XDataSerializer.LoadInstance<PostgreSqlConnectionInfo>(xml);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(serverType), serverType,
                        $"Unsupported server type. Class: {typeof(DatabaseConnectionFactory)}");
            }

            return connectionInfo;
        }
    }
}
