/*
 * Handles three service messages about stored database credentials: reading a saved entry back as
 * connection settings, testing a connection described by incoming settings, and deleting a saved
 * entry. Incoming settings are deserialized into a connection object chosen by server type and
 * wrapped in a short-info record. For local and remote SQL Server with integrated security, the
 * user name and password are moved out of that connection into a separately serialized
 * JobCredentials value, and GetConnectionSettings puts them back. Each public handler catches any
 * exception and reports it in its returned result object instead of letting it propagate.
 */
namespace Tortevik.Net.DorneDex.Service.Handling
{
    using System;
    using global::Net.Tortevik.Client.Common.SyncToGlobalDB;
    using global::Net.Tortevik.DorneDex.Defs.Native;
    using global::Net.Tortevik.DorneDex.Job.Business.Ext;
    using global::Net.Tortevik.DorneDex.Job.Business.Interface;
    using global::Net.Tortevik.DorneDex.Job.Core;
    using global::Net.Tortevik.DorneDex.Log.ClientContent;
    using global::Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
    using global::Net.Tortevik.DorneDex.Messages.Core;
    using global::Net.Tortevik.DorneDex.Messages.Data.Common;
    using global::Net.Tortevik.DorneDex.Messages.Data.Environment;
    using Tortevik.Net.DorneDex.Service.PRINORA.ext;
    using global::Net.Tortevik.DorneDex.Tools;
    using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
    using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
    using Tortevik.NET.DorneDex.Job.Sql.Impl;
    using Tortevik.Net.DorneDex.Service.Context;
    using Tortevik.SqlServerMeta;
    using ServerType = global::Tortevik.SqlServerMeta.ServerType;
    using global::DorneDex.Destination.Provider.Data;
    using global::DorneDex.Job.PostgreSql.Impl;
    using global::DorneDex.Job.PostgreSql.Impl.Local;

    /// <summary>
    /// Holds no state: each handler works only from the message it is given and the service context
    /// passed in, and builds a fresh result object.
    /// </summary>
    internal static class JobCredentialsActions
    {
        /// <summary>
        /// Shared by the catch block of every handler. The get handler's result can be passed here,
        /// so its type must derive from DataActionResult. The message comes from GetFullMessage,
        /// and the exception object is kept on the result as well.
        /// </summary>
        private static void SetErrorResult(DataActionResult info, Exception error)
        {
            info.IsSuccess = false;
            info.Message = error.GetFullMessage();
            info.Error = error;
        }

        /// <summary>
        /// Deserializes connectionSettings into the connection type for serverType and builds the
        /// matching short-info subtype with its user name copied. PostgreSql, PhpMyAdmin and local
        /// PostgreSql read it from Login, and MySql reads it from Username. The connection object
        /// is then reserialized into SqlConnection. Any server type not listed throws
        /// InvalidOperationException, which the calling handler reports as a failed result.
        /// </summary>
        private static JobCredentialsShortInfo GetJobCredentialsShortInfo(ServerType serverType, string connectionSettings)
        {
            JobCredentialsShortInfo jobCredentialsInfo;
            string sqlConnection;
            string username;
            string domain;
            // Stays null unless a SQL Server branch uses integrated security, so for every other
            // case the JobCredentials field ends up null.
            JobCredentials jobCredentials = null;
            switch (serverType)
            {
                case ServerType.LocalSqlServer:
                    var dc = XDataSerializer.LoadInstance<DatabaseConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new LocalSqlJobCredentialsInfo { IsIntegratedSecurity = dc.IntegratedSecurity, UserName = dc.UserName };
                    if (dc.IntegratedSecurity)
                    {
                        global::Net.Tortevik.DorneDex.Defs.Communication.UserCredentials.ExtractUserData(dc.UserName, out username, out domain);
                        jobCredentials = new JobCredentials { Domain = domain, UserName = username, Password = dc.Password };

                        dc.Password = null;
                        dc.UserName = null;
                    }

                    // Serialized only after the clearing above, so the stored connection text
                    // reflects the cleared fields.
                    sqlConnection = XDataSerializer.SerializeInstance(dc);
                    break;
                case ServerType.RemoteSqlServer:
                    var dcw = XDataSerializer.LoadInstance<RemoteDatabaseConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new RemoteSqlJobCredentialsInfo { IsIntegratedSecurity = dcw.IntegratedSecurity, UserName = dcw.UserName };
                    // Same split as the local case: credentials go to JobCredentials, and the
                    // connection keeps neither user name nor password.
                    if (dcw.IntegratedSecurity)
                    {
                        global::Net.Tortevik.DorneDex.Defs.Communication.UserCredentials.ExtractUserData(dcw.UserName, out username, out domain);
                        jobCredentials = new JobCredentials { Domain = domain, UserName = username, Password = dcw.Password };

                        dcw.Password = null;
                        dcw.UserName = null;
                    }

                    sqlConnection = XDataSerializer.SerializeInstance(dcw);
                    break;
                // Azure and RDS have no integrated-security branch, so any user name and password
                // stay inside the serialized connection itself.
                case ServerType.AzureSqlServer:
                    var dca = XDataSerializer.LoadInstance<AzureDatabaseConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new AzureSqlJobCredentialsInfo { UserName = dca.UserName };
                    sqlConnection = XDataSerializer.SerializeInstance(dca);
                    break;
                case ServerType.AmazonRdsSqlServer:
                    var dcr = XDataSerializer.LoadInstance<AmazonRdsDatabaseConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new AmazonRdsSqlJobCredentialsInfo { UserName = dcr.UserName };
                    sqlConnection = XDataSerializer.SerializeInstance(dcr);
                    break;
                case ServerType.PostgreSql:
                    var pgc = XDataSerializer.LoadInstance<PostgreSqlConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new PostgresqlJobCredentialsInfo { UserName = pgc.Login };
                    sqlConnection = XDataSerializer.SerializeInstance(pgc);
                    break;
                case ServerType.MySqlServer:
                    var mc = XDataSerializer.LoadInstance<MySqlConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new LocalMySqlJobCredentialsInfo { UserName = mc.Username };
                    sqlConnection = XDataSerializer.SerializeInstance(mc);
                    break;
                case ServerType.PhpMyAdminServer:
                    var pca = XDataSerializer.LoadInstance<PhpMyAdminConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new PhpMyAdminJobCredentialsInfo { UserName = pca.Login };
                    sqlConnection = XDataSerializer.SerializeInstance(pca);
                    break;

                case ServerType.LocalPostgreSql:
                    var pglc = XDataSerializer.LoadInstance<LocalPostgreSqlConnectionInfo>(connectionSettings);
                    jobCredentialsInfo = new LocalPostgreSqlJobCredentialsInfo { UserName = pglc.Login };
                    sqlConnection = XDataSerializer.SerializeInstance(pglc);
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unsupported server type: \"{0}\".", serverType));
            }

            // These common fields are filled after the switch so that every branch only has to
            // choose the subtype, the user name and the connection text.
            jobCredentialsInfo.ServerType = serverType;
            jobCredentialsInfo.SqlConnection = sqlConnection;
            jobCredentialsInfo.JobCredentials = jobCredentials == null ? null : XDataSerializer.SerializeInstance(jobCredentials);

            // ExtractExt reads the record just filled back into credentials and a connection
            // object. It therefore has to run after ServerType and SqlConnection are set above.
            // Only the server of that connection is used here, as the entry's Name.
            JobCredentials jc;
            IDatabaseConnectionInfo ci;
            jobCredentialsInfo.ExtractExt(out jc, out ci);
            jobCredentialsInfo.Name = ci.Server;

            return jobCredentialsInfo;
        }

        /// <summary>
        /// Reverses GetJobCredentialsShortInfo. For integrated-security SQL Server it writes the
        /// stored account and password back into the connection before serializing it. For every
        /// other type it is a plain load-and-reserialize round trip of SqlConnection.
        /// </summary>
        private static string GetConnectionSettings(JobCredentialsShortInfo jobCredentialsShortInfo)
        {
            string connectionSettings;
            switch (jobCredentialsShortInfo.ServerType)
            {
                case ServerType.LocalSqlServer:
                    var dc = XDataSerializer.LoadInstance<DatabaseConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    if (dc.IntegratedSecurity)
                    {
                        var jobCredentials = XDataSerializer.LoadInstance<JobCredentials>(jobCredentialsShortInfo.JobCredentials);
                        // Rebuilds the user name from the separately stored credentials via
                        // FullUserName, since the saved connection had it cleared.
                        dc.UserName = jobCredentials.FullUserName();
                        dc.Password = jobCredentials.Password;
                    }

                    connectionSettings = XDataSerializer.SerializeInstance(dc);
                    break;
                case ServerType.RemoteSqlServer:
                    var dcw = XDataSerializer.LoadInstance<RemoteDatabaseConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    if (dcw.IntegratedSecurity)
                    {
                        var jobCredentials = XDataSerializer.LoadInstance<JobCredentials>(jobCredentialsShortInfo.JobCredentials);
                        dcw.UserName = jobCredentials.FullUserName();
                        dcw.Password = jobCredentials.Password;
                    }

                    connectionSettings = XDataSerializer.SerializeInstance(dcw);
                    break;
                case ServerType.AzureSqlServer:
                    var dca = XDataSerializer.LoadInstance<AzureDatabaseConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    connectionSettings = XDataSerializer.SerializeInstance(dca);
                    break;
                case ServerType.AmazonRdsSqlServer:
                    var dcr = XDataSerializer.LoadInstance<AmazonRdsDatabaseConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    connectionSettings = XDataSerializer.SerializeInstance(dcr);
                    break;
                case ServerType.PostgreSql:
                    var pgc = XDataSerializer.LoadInstance<PostgreSqlConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    connectionSettings = XDataSerializer.SerializeInstance(pgc);
                    break;
                case ServerType.MySqlServer:
                    var mc = XDataSerializer.LoadInstance<MySqlConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    connectionSettings = XDataSerializer.SerializeInstance(mc);
                    break;
                case ServerType.PhpMyAdminServer:
                    var pca = XDataSerializer.LoadInstance<PhpMyAdminConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    connectionSettings = XDataSerializer.SerializeInstance(pca);
                    break;

                case ServerType.LocalPostgreSql:
                    var pglc = XDataSerializer.LoadInstance<LocalPostgreSqlConnectionInfo>(jobCredentialsShortInfo.SqlConnection);
                    connectionSettings = XDataSerializer.SerializeInstance(pglc);
                    break;

                default:
                    throw new InvalidOperationException(string.Format("Unsupported server type: \"{0}\".", jobCredentialsShortInfo.ServerType));
            }

            return connectionSettings;
        }

        /// <summary>
        /// Returns true when CheckConnection succeeds, and passes its error text out otherwise.
        /// </summary>
        private static bool TestConnection(JobCredentialsShortInfo jobCredentialsShortInfo, out string errorMessage)
        {
            JobCredentials jobCredentials;
            IDatabaseConnectionInfo databaseConnectionInfo;
            jobCredentialsShortInfo.ExtractExt(out jobCredentials, out databaseConnectionInfo);

            // Only connection types that implement IWithCredentials log in with the extracted
            // credentials. For the others the cast yields null.
            var impersinatedDatabaseConnectionInfo = databaseConnectionInfo as IWithCredentials;

            // The ?. turns a missing login into a null resource, which using accepts, so the check
            // then runs without a login. When a login exists, its scope stays open across the
            // check and is disposed afterwards.
            using (impersinatedDatabaseConnectionInfo?.LogIn(jobCredentials))
            {
                return databaseConnectionInfo.CheckConnection(out errorMessage);
            }
        }

        /// <summary>
        /// Looks up a saved entry by the id in the message and returns its global id, server type
        /// and settings, with any integrated-security account restored by GetConnectionSettings.
        /// </summary>
        public static object GetJobCredentials(IMessage message, ServiceContext serviceContext)
        {
            // Message starts as an empty string, so a successful result carries an empty message.
            var resultMessage = new JobCredentialsGetActionResult { MessageType = message.MessageType, Message = string.Empty };

            try
            {
                var info = JobCredentialsGetMessageInfo.CreateInstance(message.Data);
                var jobCredentialsRequest = new JobCredentialsRequest { JobCredentialsId = new JobCredentialsId(0, info.JobCredentialsId) };
                // A lookup that returns null is turned into an exception with the resource's
                // not-found text, which the catch block below then reports as a failed result.
                var jobCredentialsShortInfo = serviceContext.ClientContentService.GetJobCredentialsInfo(jobCredentialsRequest) ?? throw new InvalidOperationException(string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Cli_JobCredentialsIdNotFoundError1, jobCredentialsRequest.JobCredentialsId));
                resultMessage.JobCredentialsId = jobCredentialsShortInfo.Id.GlobalId;
                resultMessage.ServerType = jobCredentialsShortInfo.ServerType;
                resultMessage.Settings = GetConnectionSettings(jobCredentialsShortInfo);

                resultMessage.IsSuccess = true;
            }
            catch (Exception e)
            {
                SetErrorResult(resultMessage, e);
            }

            return resultMessage;
        }

        /// <summary>
        /// Tests the settings carried in the message itself, not a stored entry, by first running
        /// them through GetJobCredentialsShortInfo.
        /// </summary>
        public static object TestJobCredentials(IMessage message, ServiceContext serviceContext)
        {
            var resultMessage = new DataActionResult { MessageType = message.MessageType, Message = string.Empty };

            try
            {
                var info = JobCredentialsTestMessageInfo.CreateInstance(message.Data);
                string errorMessage;
                // A failed check is reported with CheckConnection's text and no Error object.
                // Exceptions, including an unsupported server type, go to SetErrorResult instead.
                if (!TestConnection(GetJobCredentialsShortInfo(info.ServerType, info.Settings), out errorMessage))
                {
                    resultMessage.IsSuccess = false;
                    resultMessage.Message = errorMessage;
                }
                else
                {
                    resultMessage.IsSuccess = true;
                }
            }
            catch (Exception e)
            {
                SetErrorResult(resultMessage, e);
            }

            return resultMessage;
        }

        /// <summary>
        /// Removes a saved entry by the id in the message.
        /// </summary>
        public static object DeleteJobCredentials(IMessage message, ServiceContext serviceContext)
        {
            var resultMessage = new DataActionResult { MessageType = message.MessageType, Message = string.Empty };

            try
            {
                var info = JobCredentialsDeleteMessageInfo.CreateInstance(message.Data);
                var jobCredentialsRequest = new JobCredentialsRequest { JobCredentialsId = new JobCredentialsId(0, info.JobCredentialsId) };
                // Looking the entry up before deleting means an unknown id yields the not-found
                // error instead of a delete call.
                var jobCredentialsShortInfo = serviceContext.ClientContentService.GetJobCredentialsInfo(jobCredentialsRequest) ?? throw new InvalidOperationException(string.Format(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Cli_JobCredentialsIdNotFoundError1, jobCredentialsRequest.JobCredentialsId));

                // Deletes by the Id of the record that was found, not by the id built from the
                // message.
                serviceContext.ClientContentService.DeleteJobCredentialsInfo(jobCredentialsShortInfo.Id);

                resultMessage.IsSuccess = true;
            }
            catch (Exception e)
            {
                SetErrorResult(resultMessage, e);
            }

            return resultMessage;
        }
    }
}
