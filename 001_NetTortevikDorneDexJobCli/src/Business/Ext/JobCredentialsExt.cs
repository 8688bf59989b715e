/*
 * Builds a LocalSqlJobCredentialsInfo from raw server and login settings by splitting them into
 * two serialized parts, a JobCredentials object and a DatabaseConnectionInfo. Under integrated
 * security the user name and password go into the credentials object and the connection gets empty
 * strings. Under SQL authentication it is the other way round, and the credentials object is left
 * empty. Both parts are serialized by one XDataSerializer, and then the record's name is
 * generated.
 */
using System.Security.Cryptography.X509Certificates;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using DorneDex.Destination.Provider.Data;
using Tortevik.SqlServerMeta;
using ServerType = Tortevik.SqlServerMeta.ServerType;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Ext
{
    internal static class JobCredentialsExt
    {
        public static LocalSqlJobCredentialsInfo CreateJobCredentialsInfo(JobCredentialsId id,
            string serverName, bool integratedSecurity, bool encrypt, bool trustServerCertificate, 
            string userName, string password)
        {
            JobCredentials credentials;

            if (integratedSecurity)
            {
                // The incoming userName is split into a name and a domain, and only those pieces
                // are stored.
                UserCredentials.ExtractUserData(userName, out var name, out var domain);

                credentials = new JobCredentials
                {
                    Domain = domain,
                    UserName = name,
                    Password = password
                };
            }
            else
            {
                credentials = new JobCredentials();
            }

            // No server type is passed in, so the type comes from EvaluateServerType applied to
            // the server name, starting from Undefined.
            var connection = new DatabaseConnectionInfo(ServerType.Undefined.EvaluateServerType(serverName))
            {
                IntegratedSecurity = integratedSecurity,
                Encrypt = encrypt,
                TrustServerCertificate = trustServerCertificate,
                Server = serverName,
                UserName = integratedSecurity ? string.Empty : userName,
                Password = integratedSecurity ? string.Empty : password
            };

            LocalSqlJobCredentialsInfo credentialsInfo;

            // The serializer is built with true, the same value JobInfoExt passes by default as
            // encrypted, and is disposed once both fields are filled.
            using (var dataSerializer = new XDataSerializer(true))
            {
                credentialsInfo = new LocalSqlJobCredentialsInfo
                {
                    Id = id,
                    IsIntegratedSecurity = integratedSecurity,
                    JobCredentials = dataSerializer.Serialize(credentials),
                    SqlConnection = dataSerializer.Serialize(connection)
                };
            }

            // The name is generated last, after Id and both serialized fields are set on the
            // record.
            credentialsInfo.Name = credentialsInfo.GenerateName();

            return credentialsInfo;
        }
    }
}
