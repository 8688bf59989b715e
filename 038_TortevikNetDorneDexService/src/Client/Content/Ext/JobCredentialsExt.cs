/*
 * Tests saved job credentials by turning them into the connection info for their type, opening a
 * test connection, and then checking the agent's working folders. Test dispatches on the runtime
 * credentials type. Most types go through the generic TestImpl, which uses the connection's own
 * DatabaseOperations and an optional IWithCredentials login. Remote credentials use
 * SqlServerScripter, with Windows impersonation when integrated security applies. Both paths call
 * TestWorkingFolders only after the connection test passes. Both turn any exception into a
 * JobCredentialsTestResult with IsSuccess false and the error text, so only an unsupported type
 * escapes as an exception.
 */
using System;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Ext;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Tools;
using NLog;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Business.Scripting;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;

namespace Tortevik.Net.DorneDex.Service.Client.Content.Ext
{
    public static class JobCredentialsExt
    {
        public static JobCredentialsTestResult Test(this JobCredentialsShortInfo value, ServiceContext context)
        {
            // Cases are tried from top to bottom, and each type is paired with the connection-info
            // type its data is extracted into.
            switch (value)
            {
                case LocalSqlJobCredentialsInfo x:
                    return TestImpl<DatabaseConnectionInfo>(x, context);

                case AzureSqlJobCredentialsInfo x:
                    return TestImpl<AzureDatabaseConnectionInfo>(x, context);

                case AmazonRdsSqlJobCredentialsInfo x:
                    return TestImpl<AmazonRdsDatabaseConnectionInfo>(x, context);

                case RemoteSqlJobCredentialsInfo x:
                    // With no type argument, overload resolution picks the non-generic TestImpl
                    // written for remote credentials.
                    return TestImpl(x, context);

                case LocalMySqlJobCredentialsInfo x:
                    return TestImpl<MySqlConnectionInfo>(x, context);

                case PhpMyAdminJobCredentialsInfo x:
                    return TestImpl<PhpMyAdminConnectionInfo>(x, context);

                case PostgresqlJobCredentialsInfo x:
                    return TestImpl<PostgreSqlConnectionInfo>(x, context);

                case LocalPostgreSqlJobCredentialsInfo x:
                    return TestImpl<LocalPostgreSqlConnectionInfo>(x, context);

                default:
                    // Unsupported types throw instead of returning a failed result, so callers
                    // must be ready for an exception here.
                    throw new InvalidOperationException(string.Format("Can't test the job credentials. Unsupported type: {0}.", value.GetType()));
            }
        }

        private static JobCredentialsTestResult TestImpl<T>(this JobCredentialsShortInfo value, ServiceContext context) where T : IDatabaseConnectionInfo
        {
            var log = Log;
            log.Debug("{0}. Begin. Value: \"{1}\".", nameof(TestImpl), value);

            JobCredentialsTestResult result;
            try
            {
                log.Debug("{0}. Deserializing JobCredentials data...", nameof(TestImpl));

                // Extract deserializes the stored credentials into both the login data and a
                // connection info of type T.
                value.Extract(out JobCredentials jobCredentials, out T databaseConnection);

                log.Debug("{0}. DatabaseConnection: \"{1}\".", nameof(TestImpl), databaseConnection);

                // A connection that does not implement IWithCredentials yields null, and using
                // accepts null, so no login happens. When a login scope exists, it stays open
                // through the folder checks and is disposed afterwards.
                using ((databaseConnection as IWithCredentials)?.LogIn(jobCredentials))
                {
                    log.Debug("{0}. Test database connection...", nameof(TestImpl));
                    // TestConnection reports failure through its return value and hands back the
                    // exception. The exception is rethrown, so the catch below turns it into a
                    // failed result.
                    if (databaseConnection.DatabaseOperations.TestConnection(out var testException))
                    {
                        TestWorkingFolders(databaseConnection, context);
                    }
                    else
                    {
                        throw testException;
                    }
                }

                // This point is reached only if both the connection test and the folder checks
                // passed.
                result = new JobCredentialsTestResult
                {
                    IsSuccess = true
                };
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(TestImpl));
                result = new JobCredentialsTestResult
                {
                    IsSuccess = false,
                    ErrorMessage = ex.GetFullMessage()
                };
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(TestImpl), result);
            return result;
        }

        private static JobCredentialsTestResult TestImpl(this RemoteSqlJobCredentialsInfo value, ServiceContext context)
        {
            var log = Log;
            log.Debug("{0}. Value: \"{1}\".", nameof(TestImpl), value);

            JobCredentialsTestResult result;
            try
            {
                log.Debug("{0}. Deserializing JobCredentials data...", nameof(TestImpl));

                value.Extract(out JobCredentials jobCredentials, out RemoteDatabaseConnectionInfo databaseConnection);

                log.Debug("{0}. DatabaseConnection: \"{1}\".", nameof(TestImpl), databaseConnection);

                // Integrated security needs the stored user name split into domain and user before
                // impersonating.
                if (databaseConnection.IntegratedSecurity)
                {
                    UserCredentials.ExtractUserData(jobCredentials.UserName, out var domain, out var userName);

                    // Impersonation happens only when the request's IsIntegratedSecurity is also
                    // true. Otherwise the scope is null, and the test runs under the service's own
                    // account.
                    using (value?.IsIntegratedSecurity == true ? new WindowsImpersonationContextFacade(userName, domain, jobCredentials.Password) : null)
                    {
                        SqlServerScripter.TestConnection(databaseConnection);
                    }
                }
                else
                {
                    SqlServerScripter.TestConnection(databaseConnection);
                }

                // The folder check runs after any impersonation scope is disposed, so folders are
                // tested under the service's identity.
                TestWorkingFolders(databaseConnection, context);

                result = new JobCredentialsTestResult
                {
                    IsSuccess = true
                };
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(TestImpl));
                result = new JobCredentialsTestResult
                {
                    IsSuccess = false,
                    ErrorMessage = ex.GetFullMessage()
                };
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(TestImpl), result);
            return result;
        }

        private static void TestWorkingFolders(IDatabaseConnectionInfo databaseConnection, ServiceContext context)
        {
            Log.Debug("{0}. Begin.", nameof(TestWorkingFolders));
            // Declared outside the try so the error message can name the temporary folder. It
            // stays null if the failure happens before the folder is read.
            string str = null;

            try
            {
                // A missing profile or an empty WorkingDir falls back to the overload that takes
                // no working directory.
                var agentProfile = context.Service.ConfigurationService.GetAgentProfile();

                Log.Debug("{0}. Getting the working folder...", nameof(TestImpl));
                WorkingFolders jobWorkingfolders = !string.IsNullOrEmpty(agentProfile?.WorkingDir) // user working folders ?
                   ? UserWorkingFolders.GetWorkingFolders(databaseConnection, agentProfile?.WorkingDir, null)
                   : UserWorkingFolders.GetWorkingFolders(databaseConnection, null);

                // An empty backup folder fails the test before the temporary folder is looked at.
                if (string.IsNullOrEmpty(jobWorkingfolders.GetBackupFolder()))
                    throw new InvalidOperationException(Strings.Job_DatabseBackupFolderIsEmptyError);

                str = jobWorkingfolders.GetTempFolder();
                if (string.IsNullOrEmpty(str))
                    throw new InvalidOperationException(Strings.Job_TemporaryFolderIsEmptyError);

                Log.Debug("{0}. Testing the temporary folder... TempFolder: \"{1}\".", nameof(TestImpl), str);
                // Any failure of the temporary-folder test propagates to the catch below.
                JobBase.TestTemporaryFolder(str);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TestWorkingFolders));
                // Every failure, including an empty backup folder, is rewrapped with the
                // temporary-folder test message and the original kept as the inner exception. The
                // temp-folder placeholder is null when the failure came earlier.
                throw new InvalidOperationException(string.Format(Strings.Job_TempFolderTestError1, str), ex);
            }

            Log.Debug("{0}. Return.", nameof(TestWorkingFolders));
        }
        //----------------------------------------------------------------------

        private static Logger Log
        {
            get
            {
                // The logger is resolved again on each access; TestWorkingFolders reads it several
                // times.
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
