using System;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Job.Sql.Business;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.DataContract.Restore;
using PRINORA.Channel.Contract.OperationContract;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.SqlServerMeta;
using Tortevik.Net.DorneDex.Service.Context;
using System.ServiceModel;
using Net.Tortevik.DorneDex.Job.Core;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    public partial class DesktopAppService : IDesktopAppService
    {
        /// <summary>
        /// Every operation catches all exceptions, logs them and returns them inside ResponseInfo.
        /// No fault crosses the channel as a WCF exception.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo[]> GetAllJobCredentials(ServerType[] serverTypes)
        {
            Log.Debug("{0}. Begin. ServerTypes: \"{1}\".", nameof(GetAllJobCredentials), serverTypes);
            ResponseInfo<CredentialsShortInfo[]> result;
            try
            {
                JobCredentialsShortInfo[] credentials;
                var serverTypes2 = serverTypes?.ToArray();
                using (var contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
                    credentials = contextDb.ClientContent.LoadAllJobCredentialsInfo(false, serverTypes2);
                // The condition is true when serverTypes is null or contains Local. A null filter
                // therefore means every server type, and local instances are added in that case
                // too.
                if (serverTypes?.Contains(ServerType.Local) != false)
                {
                    // Null entries are dropped only for the duplicate check. The list that is
                    // merged and returned still comes from the original array.
                    var notNullCredentials = credentials.Where(info => info != null).ToArray();
                    // Each local SQL Server instance that has no stored credential, evaluated as
                    // Local under the same name, gets a default integrated-security entry. Names
                    // are compared with ordinal, case-sensitive Equals, and a null stored name
                    // counts as empty. So a stored "PC\SQL" does not hide a discovered "pc\sql".
                    var addCredentials = SqlEnvironment.GetSqlServers().Where(x => !notNullCredentials.Any(x1 => x1.ServerType.EvaluateServerType(x1.Name) == ServerType.Local && (x1.Name ?? string.Empty).Equals(x)))
                        .Select(x => new LocalSqlJobCredentialsInfo { Name = x, IsIntegratedSecurity = true });
                    // Union also removes duplicates inside the stored list, using the types' own
                    // equality.
                    credentials = credentials.Union(addCredentials).ToArray();
                }
                result = new ResponseInfo<CredentialsShortInfo[]>(credentials.Select(x => x.ToDesktopData()).ToArray());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAllJobCredentials));
                result = new ResponseInfo<CredentialsShortInfo[]>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetAllJobCredentials), result);
            return result;
        }

        public ResponseInfo<CredentialsShortInfo> GetJobCredentials(int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetJobCredentials), jobId);
            ResponseInfo<CredentialsShortInfo> result;
            try
            {
                JobCredentialsShortInfo credentials;
                using (var contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
                    credentials = contextDb.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = new JobId(jobId) });
                // A missing record gives an empty response rather than an error.
                result = credentials == null ? new ResponseInfo<CredentialsShortInfo>() : new ResponseInfo<CredentialsShortInfo>(credentials.ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetJobCredentials));
                result = new ResponseInfo<CredentialsShortInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetJobCredentials), result);
            return result;
        }

        public ResponseInfo<CredentialsShortInfo> SaveCredentials(CredentialsShortInfo credentialsInfo)
        {
            Log.Debug("{0}. Begin. CredentialsInfo: \"{1}\".", nameof(SaveCredentials), credentialsInfo);
            ResponseInfo<CredentialsShortInfo> result;
            try
            {
                var serverCred = credentialsInfo.ToServiceData();
                // The returned value is what the content service gives back after saving, not the
                // object that was sent. Any values it fills in reach the app that way.
                result = new ResponseInfo<CredentialsShortInfo>(ServiceContext.ClientContentService.SaveJobCredentialsInfo(serverCred).ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(SaveCredentials));
                result = new ResponseInfo<CredentialsShortInfo>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveCredentials), result);
            return result;
        }

        /// <summary>
        /// Success is reported whenever the delete call does not throw. A non-existent id is not
        /// told apart by this method.
        /// </summary>
        public ResponseInfo<bool> DeleteCredentials(long id)
        {
            Log.Debug("{0}. Begin. Id: \"{1}\".", nameof(DeleteCredentials), id);
            ResponseInfo<bool> result;
            try
            {
                ServiceContext.ClientContentService.DeleteJobCredentialsInfo(new JobCredentialsId(id));

                result = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DeleteCredentials));
                result = new ResponseInfo<bool>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(DeleteCredentials), result);
            return result;
        }

        public ResponseInfo<TestResult> TestSystemCredentials(SystemCredentialsInfo systemCredentials)
        {
            Log.Debug("{0}. Begin. SystemCredentials: \"{1}\".", nameof(TestSystemCredentials), systemCredentials);
            ResponseInfo<TestResult> result;
            try
            {
                // Only Overriding credentials are checked. Any other logon type reports success
                // without trying anything.
                if (systemCredentials.LogOnType == LogOnType.Overriding)
                {
                    // The empty block opens the logon and closes it at once. Success here only
                    // means the logon was accepted; nothing runs under it.
                    using (new WindowsImpersonationContextFacade(systemCredentials.DomainName, systemCredentials.UserName, systemCredentials.Password))
                    {
                    }
                }

                result = new ResponseInfo<TestResult>(new TestResult { IsSuccess = true });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TestSystemCredentials));
                // A failed logon is reported as a TestResult with IsSuccess false and the full
                // message. It is not returned as an error response, unlike the other operations.
                result = new ResponseInfo<TestResult>(new TestResult { IsSuccess = false, ErrorMessage = ex.GetFullMessage() });
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(TestSystemCredentials), result);
            return result;
        }

        public ResponseInfo<TestResult> TestJobCredentials(CredentialsTestArgsInfo credentialsTestArgs)
        {
            // Impersonation applies only when system credentials are given, the test is not
            // integrated security, the logon type is not None, and a user name or password is
            // present. In every other case it returns null. A using block accepts null, so the
            // test then runs under the service's own account.
            WindowsImpersonationContextFacade Impersonate(SystemCredentials sc, bool isIntegratedSecurity)
            {
                if (sc != null && !isIntegratedSecurity && sc.LogOnType != global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType.None && (!string.IsNullOrEmpty(sc.UserName) || !string.IsNullOrEmpty(sc.Password)))
                    return new global::Net.Tortevik.DorneDex.Defs.Native.WindowsImpersonationContextFacade(sc.Domain, sc.UserName, sc.Password);

                return null;
            }

            Log.Debug("{0}. Begin. CredentialsInfo: \"{1}\".", nameof(TestJobCredentials), credentialsTestArgs);
            ResponseInfo<TestResult> result;
            try
            {
                var credentialsInfo = credentialsTestArgs.Credentials.ToServiceData();
                // The system credentials take the ProcessId of the job credentials. They must
                // therefore be converted after credentialsInfo.
                var systemCredentials = credentialsTestArgs.SystemCredentials?.ToServiceData(credentialsInfo.ProcessId);

                Log.Debug("{0}. Running the test... Credentials: \"{1}\"; SysCredentials: \"{2}\".", nameof(TestJobCredentials), credentialsInfo, systemCredentials);
                JobCredentialsTestResult testResult;
                // The test runs inside the impersonated logon, so any Windows authentication it
                // does uses those credentials. The logon ends before the result is converted.
                using (Impersonate(systemCredentials, credentialsInfo.IsIntegratedSecurity))
                {
                    testResult = ServiceContext.ClientContentService.TestJobCredentials(credentialsInfo);
                }
                result = new ResponseInfo<TestResult>(testResult.ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TestJobCredentials));
                // Here a failure becomes an error response. A credential check that runs but fails
                // is instead carried in testResult.
                result = new ResponseInfo<TestResult>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(TestJobCredentials), result);
            return result;
        }

        public ResponseInfo<String> GetCommantLineExample(CredentialsShortInfo jobCredentialsInfo)
        {
            Log.Debug("{0}. Begin. JobCredentialsInfo: \"{1}\".", nameof(GetCommantLineExample), jobCredentialsInfo);
            ResponseInfo<String> result;
            try
            {
                result = new ResponseInfo<String>(DesktopAppHandler.GetCommantLineExample(jobCredentialsInfo));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetCommantLineExample));
                result = new ResponseInfo<String>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetCommantLineExample), result);
            return result;
        }

        /// <summary>
        /// This lists the same local instances that GetAllJobCredentials merges in, but without
        /// stored credentials.
        /// </summary>
        public ResponseInfo<String[]> GetSqlSerevers()
        {
            Log.Debug("{0}. Begin.", nameof(GetSqlSerevers));
            ResponseInfo<String[]> result;
            try
            {
                result = new ResponseInfo<String[]>(SqlEnvironment.GetSqlServers().ToArray());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetSqlSerevers));
                result = new ResponseInfo<String[]>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetSqlSerevers), result);
            return result;
        }

        /// <summary>
        /// The offset and limit are passed straight to the history query. The count of all rows
        /// comes from GetCountJobExecHistory, so the caller pages with both.
        /// </summary>
        public ResponseInfo<JobExecInfo[]> LoadJobExecHistory(long offset, int limit, int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; Offset: \"{2}\"; Limit: \"{3}\".", nameof(LoadJobExecHistory), jobId, offset, limit);
            ResponseInfo<JobExecInfo[]> result;
            try
            {
                JobExecInfo[] jobExecs;
                JobShortInfo jobInfo;
                // The job type must be known before the history database is opened. It comes from
                // the context database, a separate handler closed before the routines query.
                using (ContextDatabaseHandler contextDb = new ContextDatabaseHandler(ServiceContext.Handler))
                    jobInfo = contextDb.Jobs.LoadJobShortInfo(new JobId(jobId));

                using (var contextDb = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    // Job type 3 reads restore runs. Every other type reads backup runs, so a new
                    // job type falls into the backup branch.
                    if (jobInfo.JobType == 3)
                    {
                        // The settings are loaded once and shared by every row. The as cast yields
                        // null when the stored settings are not restore settings.
                        var restoreJobSettings = DesktopAppHandler.LoadJobSettings(ServiceContext, new JobId(jobId)) as RestoreJobSettingsInfo;
                        jobExecs = contextDb.LoadAllRunsRestore(offset, limit, jobId).Select(x => {
                            var ret = x.ToRestoreJobExecInfo(ServiceContext, restoreJobSettings);
                            return ret;
                            }).ToArray();
                    }
                    else
                        jobExecs = contextDb.LoadAllBakups(offset, limit, jobId).Select(x => x.ToBackupJobExecInfo()).ToArray();
                }
                result = new ResponseInfo<JobExecInfo[]>(jobExecs);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadJobExecHistory));
                result = new ResponseInfo<JobExecInfo[]>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadJobExecHistory), result);
            return result;
        }

        /// <summary>
        /// jobId is a long here but an int in LoadJobExecHistory. Ids above int.MaxValue can be
        /// counted but not listed.
        /// </summary>
        public ResponseInfo<int> GetCountJobExecHistory(long jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetCountJobExecHistory), jobId);
            ResponseInfo<int> result;
            try
            {
                int count;
                using (var contextDb = new RoutinesDatabaseHandler(ServiceContext.Handler))
                    count = contextDb.GetCountHistoryJob(jobId);
                result = new ResponseInfo<int>(count);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetCountJobExecHistory));
                result = new ResponseInfo<int>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetCountJobExecHistory), result);
            return result;
        }
    }
}
