/*
 * Converts database-credential records between two shapes. The job-side shape keeps the connection
 * details and Windows-style credentials as serialized strings inside a JobCredentialsShortInfo
 * subtype. The desktop-channel shape is a CredentialsShortInfo subtype with plain fields. The
 * ToDesktopData and ToServiceData dispatchers match the runtime type and forward to a per-engine
 * ...Ext method, and an unsupported type throws InvalidOperationException. The service-side
 * methods build a typed connection object and serialize it with a fresh XDataSerializer.
 * ExtractExt reverses that step, choosing the connection class from ServerType. Enum fields cross
 * between the two contracts by numeric cast, so paired enums must keep the same underlying values.
 */
using System;
using Tortevik.SqlServerMeta;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using DorneDex.Destination.Provider.Data;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    /// <summary>
    /// Holds only static extension methods and no fields, so each conversion depends on its
    /// argument plus the serializer it creates for that call.
    /// </summary>
    public static class CredentialsInfoExt
    {
        /// <summary>
        /// Deserializes both parts of a job-side record: the job credentials through the overload
        /// that takes a serializer, then the connection string into the class chosen by ServerType.
        /// The result is returned through the IDatabaseConnectionInfo interface, so callers must
        /// cast to reach engine-specific members.
        /// </summary>
        public static void ExtractExt(this JobCredentialsShortInfo jobCredentialsInfo, out JobCredentials jobCredentials, out IDatabaseConnectionInfo sqlConnection)
        {
            // One serializer instance serves both deserializations, and the using block disposes
            // it even when the default branch throws.
            using (var ds = new XDataSerializer(true))
            {
                jobCredentialsInfo.ExtractExt(out jobCredentials, ds);

                // Each supported ServerType maps to exactly one connection class, and the stored
                // string must have been serialized from that class for Load to succeed. For
                // example, ServerType.PostgreSql is read as PostgreSqlConnectionInfo.
                switch (jobCredentialsInfo.ServerType)
                {
                    case ServerType.LocalSqlServer:
                        // A null or empty SqlConnection yields a null connection instead of a Load
                        // call; the same rule is repeated in every case below.
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<DatabaseConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    case ServerType.RemoteSqlServer:
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<RemoteDatabaseConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    case ServerType.AzureSqlServer:
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<AzureDatabaseConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    case ServerType.AmazonRdsSqlServer:
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<AmazonRdsDatabaseConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    case ServerType.MySqlServer:
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<MySqlConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    case ServerType.PhpMyAdminServer:
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<PhpMyAdminConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    case ServerType.PostgreSql:
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<PostgreSqlConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    case ServerType.LocalPostgreSql:
                        sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection)? null : ds.Load<LocalPostgreSqlConnectionInfo>(jobCredentialsInfo.SqlConnection);
                        break;
                    default:
                        // Any ServerType outside the eight handled values ends here, after
                        // jobCredentials has already been extracted.
                        throw new InvalidOperationException($"Can't exctract SQL connection from the server type: {jobCredentialsInfo.ServerType}. Conversion type: {typeof(CredentialsInfoExt)}.");
                }
            }
        }

        /// <summary>
        /// Dispatches a job-side record to the matching per-engine ToDesktopDataExt overload, which
        /// picks the engine-specific desktop contract type returned as the base
        /// CredentialsShortInfo.
        /// </summary>
        public static CredentialsShortInfo ToDesktopData(this JobCredentialsShortInfo value)
        {
            CredentialsShortInfo result;
            
            // Type patterns are tested top to bottom and the first match wins. A null value
            // matches none of them and reaches the default branch, where value.GetType() throws
            // NullReferenceException instead of the InvalidOperationException.
            switch (value)
            {
                case LocalSqlJobCredentialsInfo localSqlJobCredentialsInfo:
                    result = localSqlJobCredentialsInfo.ToDesktopDataExt();
                    break;
                    
                case AzureSqlJobCredentialsInfo azureSql:
                    result = azureSql.ToDesktopDataExt();
                    break;
                    
                case AmazonRdsSqlJobCredentialsInfo azureSql:
                    result = azureSql.ToDesktopDataExt();
                    break;
                    
                case RemoteSqlJobCredentialsInfo remoteSql:
                    result = remoteSql.ToDesktopDataExt();
                    break;
                    
                case LocalMySqlJobCredentialsInfo localMySql:
                    result = localMySql.ToDesktopDataExt();
                    break;

                case PhpMyAdminJobCredentialsInfo phpMyAdminInfo:
                    result = phpMyAdminInfo.ToDesktopDataExt();
                    break;
                    
                case PostgresqlJobCredentialsInfo postgresqlInfo:
                    result = postgresqlInfo.ToDesktopDataExt();
                    break;
                    
                case LocalPostgreSqlJobCredentialsInfo localPostgreSqlJobCredentialsInfo:
                    result = localPostgreSqlJobCredentialsInfo.ToDesktopDataExt();
                    break;
                    
                default:
                    // The message names the runtime type, so a new credentials subtype reports
                    // itself here until a case is added for it.
                    throw new InvalidOperationException($"Can't convert to desktop data. Credentials type is not supported: {value.GetType()}. Conversion type: {typeof(CredentialsInfoExt)}.");
            }

            return result;
        }

        /// <summary>
        /// Builds desktop fields for a local SQL Server record, taking user name and password from
        /// whichever serialized part holds them for the chosen security mode.
        /// </summary>
        public static LocalSqlCredentialsInfo ToDesktopDataExt(this LocalSqlJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials jobCredentials, out DatabaseConnectionInfo sqlConnection);
            // A missing connection counts as SQL authentication, and Encypt and
            // TrustServerCertificate then also default to false below.
            bool isIntegratedSecurity = sqlConnection?.IntegratedSecurity ?? false;
            
            // Because ?? binds tighter than ?:, each ternary reads as !isIntegratedSecurity ?
            // connection value : (job value ?? empty). With IntegratedSecurity true and stored job
            // credentials Domain "CORP" and UserName "svc", the result has UserName "svc" and
            // Domain "CORP". With IntegratedSecurity false, UserName comes from the connection,
            // which may be null if no connection was stored, and Domain is always empty.
            var result = new LocalSqlCredentialsInfo()
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                Encypt = sqlConnection?.Encrypt ?? false,
                TrustServerCertificate = sqlConnection?.TrustServerCertificate ?? false,
                IsIntegratedSecurity = isIntegratedSecurity,
                UserName = !isIntegratedSecurity ? sqlConnection?.UserName : jobCredentials?.UserName ?? string.Empty,
                Password = !isIntegratedSecurity ? sqlConnection?.Password : jobCredentials?.Password ?? string.Empty,
                Version = value.Version,
                Domain = isIntegratedSecurity ? jobCredentials?.Domain ?? string.Empty : string.Empty
            };
            return result;
        }

        /// <summary>
        /// Maps an Azure SQL record; the job credentials part is discarded because this engine
        /// keeps everything in the connection.
        /// </summary>
        public static AzureSqlCredentialsInfo ToDesktopDataExt(this AzureSqlJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials _, out AzureDatabaseConnectionInfo sqlConnection);

            // The connection must be non-null, since UserName and Password are read without a null
            // check. ServerName is filled from Name, not from the connection; ToServiceDataExt
            // falls back to Name only when ServerName is empty.
            var result = new AzureSqlCredentialsInfo
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                ServerName = value.Name,
                UserName = sqlConnection.UserName,
                Password = sqlConnection.Password,

            };
            return result;
        }
        
        /// <summary>
        /// Mirrors the Azure mapping for Amazon RDS. It has the same non-null connection
        /// requirement, and ServerName is again copied from Name.
        /// </summary>
        public static AmazonRdsSqlCredentialsInfo ToDesktopDataExt(this AmazonRdsSqlJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials _, out AmazonRdsDatabaseConnectionInfo sqlConnection);

            var result = new AmazonRdsSqlCredentialsInfo
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                ServerName = value.Name,
                UserName = sqlConnection.UserName,
                Password = sqlConnection.Password,

            };
            return result;
        }
        
        /// <summary>
        /// Maps a remote SQL Server record with the same credential-source rule as the local
        /// overload, plus Timeout.
        /// </summary>
        public static RemoteSqlCredentialsInfo ToDesktopDataExt(this RemoteSqlJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials jobCredentials, out RemoteDatabaseConnectionInfo sqlConnection);
            bool isIntegratedSecurity = sqlConnection?.IntegratedSecurity ?? false;

            // Encrypt, TrustServerCertificate and Timeout are read directly, so a null connection
            // throws here even though isIntegratedSecurity tolerates null. In integrated mode,
            // UserName, Password and Domain come from the job credentials, falling back to empty
            // strings.
            var result = new RemoteSqlCredentialsInfo
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                ServerName = value.Name,
                Encypt = sqlConnection.Encrypt,
                TrustServerCertificate = sqlConnection.TrustServerCertificate,
                UserName = !isIntegratedSecurity ? sqlConnection?.UserName : jobCredentials?.UserName ?? string.Empty,
                Password = !isIntegratedSecurity ? sqlConnection?.Password : jobCredentials?.Password ?? string.Empty,
                Domain = isIntegratedSecurity ? jobCredentials?.Domain ?? string.Empty : string.Empty,
                Timeout = sqlConnection.Timeout,
                IsIntegratedSecurity = isIntegratedSecurity
            };
            return result;
        }

        /// <summary>
        /// Maps a MySQL record; every field comes from the deserialized MySqlConnectionInfo, which
        /// must be non-null.
        /// </summary>
        public static LocalMySqlCredentialsInfo ToDesktopDataExt(this LocalMySqlJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials _, out MySqlConnectionInfo mySqlConnectionInfo);
            
            // ServerType is fixed to MySqlServer regardless of what the record stores. The SSH
            // authentication enum is cast by numeric value, so both enums must list their members
            // with the same numbers.
            var result = new LocalMySqlCredentialsInfo
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                HostName = mySqlConnectionInfo.ServerHost,
                UserName = mySqlConnectionInfo.Username,
                Password = mySqlConnectionInfo.Password,
                MySqlPort = mySqlConnectionInfo.ServerPort,
                ServerType = ServerType.MySqlServer,
                
                PathToBinFolder = mySqlConnectionInfo.PathToBinFolder,
                Timeout = mySqlConnectionInfo.Timeout,
                
                UseSsh = mySqlConnectionInfo.UseSsh,
                SshHostName = mySqlConnectionInfo.SshHost,
                SshPort = mySqlConnectionInfo.SshPort,
                SshMappedPort = mySqlConnectionInfo.SshMappedPort,
                SshUserName = mySqlConnectionInfo.SshUsername,
                SshAuthenticationMethod = (global::PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod)mySqlConnectionInfo.SshAuthenticationMethod,
                SshPassword = mySqlConnectionInfo.SshPassword,
                SshPrivateKey = mySqlConnectionInfo.SshPrivateKey
            };
            return result;
        }
        
        /// <summary>
        /// Maps a PostgreSQL record, including the SSH tunnel settings; the connection must be
        /// non-null.
        /// </summary>
        public static PostgreSqlCredentialsInfo ToDesktopDataExt(this PostgresqlJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials _, out PostgreSqlConnectionInfo sqlConnection);
            
            // SslMode, PasswordSetterType and SshAuthenticationMethod are converted by numeric
            // cast into the channel contract enums. ServerType is fixed to PostgreSql.
            var result = new PostgreSqlCredentialsInfo
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                ServerName = sqlConnection.Server,
                UserName = sqlConnection.Login,
                Password = sqlConnection.Password,
                DefaultDatabaseName = sqlConnection.DefaultDatabaseName,
                ServerType = ServerType.PostgreSql,
                
                Port = sqlConnection.Port,
                SslMode = (global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.SslMode)sqlConnection.SslMode,
                PathToBinFolder = sqlConnection.PathToBinFolder,
                PasswordSetterType = (global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.PostgresqlPasswordSetterType)sqlConnection.PasswordSetterType,
                
                UseSsh = sqlConnection.UseSsh,
                SshHostName = sqlConnection.SshHost,
                SshPort = sqlConnection.SshPort,
                SshMappedPort = sqlConnection.SshMappedPort,
                SshUserName = sqlConnection.SshUsername,
                SshAuthenticationMethod = (global::PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod)sqlConnection.SshAuthenticationMethod,
                SshPassword = sqlConnection.SshPassword,
                SshPrivateKey = sqlConnection.SshPrivateKey
            };
            return result;
        }
        
        /// <summary>
        /// Maps a phpMyAdmin record: the desktop HostName carries the connection's MyAdminEndPoint,
        /// and UserName carries its Login.
        /// </summary>
        public static PhpMyAdminCredentialsInfo ToDesktopDataExt(this PhpMyAdminJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials _, out PhpMyAdminConnectionInfo sqlConnection);
            
            var result = new PhpMyAdminCredentialsInfo
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                HostName = sqlConnection.MyAdminEndPoint,
                UserName = sqlConnection.Login,
                Password = sqlConnection.Password,
                ServerType = ServerType.PhpMyAdminServer,
                MySqlInstanceName = sqlConnection.MySqlInstanceName,
            };
            return result;
        }
        
        /// <summary>
        /// Maps a local PostgreSQL record like the PostgreSQL overload but without SSH fields, with
        /// ServerType fixed to LocalPostgreSql.
        /// </summary>
        public static LocalPostgreSqlCredentialsInfo ToDesktopDataExt(this LocalPostgreSqlJobCredentialsInfo value)
        {
            value.Extract(out JobCredentials _, out LocalPostgreSqlConnectionInfo sqlConnection);
            
            var result = new LocalPostgreSqlCredentialsInfo
            {
                Id = value.Id?.ToServiceData(),
                Name = value.Name,
                ServerName = sqlConnection.Server,
                UserName = sqlConnection.Login,
                Password = sqlConnection.Password,
                DefaultDatabaseName = sqlConnection.DefaultDatabaseName,
                ServerType = ServerType.LocalPostgreSql,
                
                Port = sqlConnection.Port,
                SslMode = (global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.SslMode)sqlConnection.SslMode,
                PathToBinFolder = sqlConnection.PathToBinFolder,
                PasswordSetterType = (global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.PostgresqlPasswordSetterType)sqlConnection.PasswordSetterType,
            };
            return result;
        }
        
        /// <summary>
        /// Copies the system logon credentials field by field. ServiceUserName is not taken from
        /// the input; it comes from DesktopAppHandler.GetUserName() at the time of the call.
        /// </summary>
        public static SystemCredentialsInfo ToDesktopData(this SystemCredentials value)
        {
            return new SystemCredentialsInfo
            {
                LogOnType = value.LogOnType.ToDesktopData(),
                DomainName = value.Domain,
                UserName = value.UserName,
                Password = value.Password,
                ServiceUserName = DesktopAppHandler.GetUserName()
            };
        }

        /// <summary>
        /// Numeric cast between the two LogOnType enums, so a value with no matching member in the
        /// target enum passes through unnamed instead of failing.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.LogOnType ToDesktopData(this global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType value)
        {
            return (global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.LogOnType)value;
        }
     
        /// <summary>
        /// Reverse dispatcher: routes a desktop record to the ToServiceDataExt overload for its
        /// runtime type.
        /// </summary>
        public static JobCredentialsShortInfo ToServiceData(this CredentialsShortInfo value)
        {
            JobCredentialsShortInfo result;
            
            // As in ToDesktopData, the first matching type wins and a null value reaches default,
            // where GetType() throws NullReferenceException.
            switch (value)
            {
                case LocalSqlCredentialsInfo localSqlJobCredentialsInfo:
                    result = localSqlJobCredentialsInfo.ToServiceDataExt();
                    break;
                    
                case AzureSqlCredentialsInfo azureSql:
                    result = azureSql.ToServiceDataExt();
                    break;
                    
                case AmazonRdsSqlCredentialsInfo azureSql:
                    result = azureSql.ToServiceDataExt();
                    break;
                    
                case RemoteSqlCredentialsInfo remoteSql:
                    result = remoteSql.ToServiceDataExt();
                    break;
                    
                case LocalMySqlCredentialsInfo localMySql:
                    result = localMySql.ToServiceDataExt();
                    break;

                case PhpMyAdminCredentialsInfo phpMyAdminInfo:
                    result = phpMyAdminInfo.ToServiceDataExt();
                    break;
                    
                case PostgreSqlCredentialsInfo postgresqlInfo:
                    result = postgresqlInfo.ToServiceDataExt();
                    break;
                    
                case LocalPostgreSqlCredentialsInfo localPostgreSqlJobCredentialsInfo:
                    result = localPostgreSqlJobCredentialsInfo.ToServiceDataExt();
                    break;
                    
                default:
                    throw new InvalidOperationException($"Credentials info is not supported: {value.GetType()}.");
            }

            return result;
        }
        
        /// <summary>
        /// Inverse of the local SQL ToDesktopDataExt. It decides which serialized part receives the
        /// user name and password, based on IsIntegratedSecurity.
        /// </summary>
        public static LocalSqlJobCredentialsInfo ToServiceDataExt(this LocalSqlCredentialsInfo value)
        {
            JobCredentials jobCredentials;
            DatabaseConnectionInfo sqlConnection;
            
            // In integrated mode, domain, user and password go into JobCredentials, and the
            // connection carries no login of its own.
            if (value.IsIntegratedSecurity)
            {
                jobCredentials = new JobCredentials()
                {
                    Domain = value.Domain,
                    UserName = value.UserName,
                    Password = value.Password
                };
                sqlConnection = new DatabaseConnectionInfo(value.ServerType)
                {
                    IntegratedSecurity = true,
                    Server = value.Name,
                    Encrypt = value.Encypt,
                    TrustServerCertificate = value.TrustServerCertificate
                };
            }
            else
            {
                // In SQL-authentication mode, JobCredentials stays empty and the login moves into
                // the connection. The desktop Domain is therefore dropped in this mode.
                jobCredentials = new JobCredentials();
                sqlConnection = new DatabaseConnectionInfo(value.ServerType)
                {
                    IntegratedSecurity = false,
                    Server = value.Name,
                    Encrypt = value.Encypt,
                    TrustServerCertificate = value.TrustServerCertificate,
                    UserName = value.UserName,
                    Password = value.Password
                };
            }

            // Only LocalId carries over into the service id; GlobalId from the input is not used.
            // For example, LocalId 5 gives new JobCredentialsId(5), while a null Id or a null
            // LocalId gives a null Id. Name also serves as the connection's Server.
            using (var ds = new XDataSerializer(true))
            {
                var result = new LocalSqlJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    IsIntegratedSecurity = value.IsIntegratedSecurity,
                    Version = value.Version,
                    JobCredentials = ds.Serialize(jobCredentials),
                    SqlConnection = ds.Serialize(sqlConnection),
                    Name = value.Name,
                    ProcessId = value.ProcessId
                };
                return result;
            }
        }
        
        /// <summary>
        /// Builds the Azure connection from ServerName, or from Name when ServerName is null or
        /// empty. For example, ServerName "" and Name "srv1" produce a connection to "srv1".
        /// </summary>
        public static AzureSqlJobCredentialsInfo ToServiceDataExt(this AzureSqlCredentialsInfo value)
        {
            var sqlConnection = new AzureDatabaseConnectionInfo(string.IsNullOrEmpty(value.ServerName)? value.Name : value.ServerName, value.UserName, value.Password);
            
            using (var ds = new XDataSerializer(true))
            {
                // JobCredentials is stored as an empty string because this engine keeps its login
                // only inside the serialized connection.
                var result = new AzureSqlJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    Version = value.Version,
                    Name = value.Name,
                    SqlConnection = ds.Serialize(sqlConnection),
                    JobCredentials = string.Empty,
                    ProcessId = value.ProcessId
                };
                return result;   
            }
        }
        
        /// <summary>
        /// Same construction as Azure for Amazon RDS, including the fallback from an empty
        /// ServerName to Name and the empty JobCredentials string.
        /// </summary>
        public static AmazonRdsSqlJobCredentialsInfo ToServiceDataExt(this AmazonRdsSqlCredentialsInfo value)
        {
            var sqlConnection = new AmazonRdsDatabaseConnectionInfo(string.IsNullOrEmpty(value.ServerName)? value.Name : value.ServerName, value.UserName, value.Password);
            
            using (var ds = new XDataSerializer(true))
            {
                var result = new AmazonRdsSqlJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    Version = value.Version,
                    Name = value.Name,
                    SqlConnection = ds.Serialize(sqlConnection),
                    JobCredentials = string.Empty,
                    ProcessId = value.ProcessId
                };
                return result;   
            }
        }
        
        /// <summary>
        /// Inverse of the remote ToDesktopDataExt, splitting the credentials by
        /// IsIntegratedSecurity as in the local SQL overload. Unlike that overload, it also stores
        /// IsIntegratedSecurity on the result.
        /// </summary>
        public static RemoteSqlJobCredentialsInfo ToServiceDataExt(this RemoteSqlCredentialsInfo value)
        {
            RemoteDatabaseConnectionInfo sqlConnection;
            JobCredentials jobCredentials;

            bool isIntegratedSecurity = value.IsIntegratedSecurity;
            
            if (isIntegratedSecurity)
            {
                jobCredentials = new JobCredentials()
                {
                    Domain = value.Domain,
                    UserName = value.UserName,
                    Password = value.Password
                };
                // The integrated branch sets no Timeout, so the connection keeps whatever default
                // RemoteDatabaseConnectionInfo gives it.
                sqlConnection = new RemoteDatabaseConnectionInfo()
                {
                    IntegratedSecurity = true,
                    Server = value.Name,
                    Encrypt = value.Encypt,
                    TrustServerCertificate = value.TrustServerCertificate
                };
            }
            else
            {
                // Only this SQL-authentication branch copies Timeout into the connection.
                jobCredentials = new JobCredentials();
                sqlConnection = new RemoteDatabaseConnectionInfo()
                {
                    IntegratedSecurity = false,
                    Server = value.Name,
                    Encrypt = value.Encypt,
                    TrustServerCertificate = value.TrustServerCertificate,
                    UserName = value.UserName,
                    Password = value.Password,
                    Timeout = value.Timeout,
                };
            }

            using (var ds = new XDataSerializer(true))
            {
                var result = new RemoteSqlJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    Version = value.Version,
                    Name = value.Name,
                    SqlConnection = ds.Serialize(sqlConnection),
                    JobCredentials = ds.Serialize(jobCredentials),
                    ProcessId = value.ProcessId,
                    IsIntegratedSecurity = isIntegratedSecurity
                };
                return result;
            }
        }

        /// <summary>
        /// Packs the MySQL and SSH settings into a MySqlConnectionInfo. The ports are cast to
        /// ushort, so in an unchecked context a value outside 0–65535 wraps; for example, 70000
        /// becomes 4464.
        /// </summary>
        public static LocalMySqlJobCredentialsInfo ToServiceDataExt(this LocalMySqlCredentialsInfo value)
        {
            var sqlConnection = new MySqlConnectionInfo
            {
                Username = value.UserName,
                Password = value.Password,
                ServerPort = (ushort)value.MySqlPort,
                ServerHost = value.HostName,
                PathToBinFolder = value.PathToBinFolder,
                Timeout = value.Timeout,
                
                UseSsh = value.UseSsh,
                SshHost = value.SshHostName,
                SshPort = (ushort)value.SshPort,
                SshMappedPort = (ushort)value.SshMappedPort,
                SshUsername = value.SshUserName,
                SshPassword = value.SshPassword,
                SshAuthenticationMethod = (global::Net.Tortevik.DorneDex.Defs.Communication.SshAuthenticationMethod)value.SshAuthenticationMethod,
                SshPrivateKey = value.SshPrivateKey,
            };
            
            // The connection is serialized into SqlConnection, and JobCredentials is left as an
            // empty string.
            using (var ds = new XDataSerializer(true))
            {
                var result = new LocalMySqlJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    Version = value.Version,
                    Name = value.Name,
                    SqlConnection = ds.Serialize(sqlConnection),
                    JobCredentials = string.Empty,
                    ProcessId = value.ProcessId
                };
                return result;
            }
        }
        
        /// <summary>
        /// Builds a PostgreSqlConnectionInfo, with ports assigned without a cast and enums
        /// converted by numeric value into the PostgreSQL job enums.
        /// </summary>
        public static PostgresqlJobCredentialsInfo ToServiceDataExt(this PostgreSqlCredentialsInfo value)
        {
            var sqlConnection = new PostgreSqlConnectionInfo()
            {
                Server = value.ServerName,
                Login = value.UserName,
                Password = value.Password,
                DefaultDatabaseName = value.DefaultDatabaseName,
                
                Port = value.Port,
                SslMode = (global::DorneDex.Job.PostgreSql.Business.SslMode)value.SslMode,
                PathToBinFolder = value.PathToBinFolder,
                PasswordSetterType = (global::DorneDex.Job.PostgreSql.Business.PasswordSetterType)value.PasswordSetterType,
                
                UseSsh = value.UseSsh,
                SshHost = value.SshHostName,
                SshPort = value.SshPort,
                SshMappedPort = value.SshMappedPort,
                SshUsername = value.SshUserName,
                SshPassword = value.SshPassword,
                SshAuthenticationMethod = (global::Net.Tortevik.DorneDex.Defs.Communication.SshAuthenticationMethod)value.SshAuthenticationMethod,
                SshPrivateKey = value.SshPrivateKey,
            };
            
            using (var ds = new XDataSerializer(true))
            {
                var result = new PostgresqlJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    Version = value.Version,
                    Name = value.Name,
                    SqlConnection = ds.Serialize(sqlConnection),
                    JobCredentials = string.Empty,
                    ProcessId = value.ProcessId
                };
                return result;
            }
        }
        
        /// <summary>
        /// Stores the desktop HostName as the phpMyAdmin endpoint, mirroring ToDesktopDataExt, so a
        /// round trip keeps the same fields.
        /// </summary>
        public static PhpMyAdminJobCredentialsInfo ToServiceDataExt(this PhpMyAdminCredentialsInfo value)
        {
            var sqlConnection = new PhpMyAdminConnectionInfo()
            {
                MyAdminEndPoint = value.HostName,
                Login = value.UserName,
                Password = value.Password,
                MySqlInstanceName = value.MySqlInstanceName,
            };
            
            using (var ds = new XDataSerializer(true))
            {
                var result = new PhpMyAdminJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    Version = value.Version,
                    Name = value.Name,
                    SqlConnection = ds.Serialize(sqlConnection),
                    JobCredentials = string.Empty,
                    ProcessId = value.ProcessId
                };
                return result;
            }
        }
        
        /// <summary>
        /// Same as the PostgreSQL overload without SSH settings, which this record type does not
        /// carry.
        /// </summary>
        public static LocalPostgreSqlJobCredentialsInfo ToServiceDataExt(this LocalPostgreSqlCredentialsInfo value)
        {
            var sqlConnection = new LocalPostgreSqlConnectionInfo()
            {
                Server = value.ServerName,
                Login = value.UserName,
                Password = value.Password,
                DefaultDatabaseName = value.DefaultDatabaseName,
                Port = value.Port,
                SslMode = (global::DorneDex.Job.PostgreSql.Business.SslMode)value.SslMode,
                PathToBinFolder = value.PathToBinFolder,
                PasswordSetterType = (global::DorneDex.Job.PostgreSql.Business.PasswordSetterType)value.PasswordSetterType
            };
            
            using (var ds = new XDataSerializer(true))
            {
                var result = new LocalPostgreSqlJobCredentialsInfo()
                {
                    Id = value.Id?.LocalId == null ? null : new JobCredentialsId(value.Id.LocalId.Value),
                    ServerType = value.ServerType,
                    Version = value.Version,
                    Name = value.Name,
                    SqlConnection = ds.Serialize(sqlConnection),
                    JobCredentials = string.Empty,
                    ProcessId = value.ProcessId
                };
                return result;
            }
        }
        
        /// <summary>
        /// Rebuilds SystemCredentials from the logon type, domain, user name and password.
        /// ServiceUserName from the desktop side is not carried back.
        /// </summary>
        public static SystemCredentials ToServiceData(this SystemCredentialsInfo value, int? processId = null)
        {
            return new SystemCredentials(value.LogOnType.ToServiceData(),  value.DomainName, value.UserName, value.Password);
        }

        /// <summary>
        /// Copies both LocalId and GlobalId into the desktop id, so the service-to-desktop
        /// direction keeps the global id that the reverse direction drops.
        /// </summary>
        public static CredentialsId ToServiceData(this JobCredentialsId value)
        {
            return new CredentialsId()
            { 
                LocalId = value.LocalId,
                GlobalId = value.GlobalId,
            };
        }
        
    }
}
