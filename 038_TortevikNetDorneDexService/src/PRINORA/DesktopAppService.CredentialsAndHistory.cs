/*
 * Serves the desktop client's requests for job credentials and job run history. Every public
 * method logs its arguments, does its work inside a try/catch, converts between service models and
 * desktop contract types with ToServiceData and ToDesktopData, and returns the outcome in a
 * ResponseInfo. Failures are logged and returned as a ResponseInfo instead of being thrown.
 * Credential reads go through ContextDatabaseHandler, while saves, deletes and tests go through
 * ServiceContext.ClientContentService. History reads go through RoutinesDatabaseHandler. Each
 * handler is opened per call and disposed before the method returns.
 */
using Net.Tortevik.DorneDex.Log.ClientContent;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using SqlServerMeta = Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.OperationContract;

namespace Tortevik.Net.DorneDex.Service.PRINORA
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using global::NLog;
    using global::Net.Tortevik.DorneDex.Context.Context;
    using global::Net.Tortevik.DorneDex.Context.Context.Data;
    using global::Net.Tortevik.DorneDex.Defs;
    using global::Net.Tortevik.DorneDex.Defs.Communication;
    using global::Net.Tortevik.DorneDex.Defs.Native;
    using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
    using global::Net.Tortevik.DorneDex.Job.Core;
    using global::Tortevik.NET.DorneDex.Job.Sql.Business;
    using global::Net.Tortevik.DorneDex.Log.Backup;
    using global::Net.Tortevik.DorneDex.Log.Core;
    using global::Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
    using global::Net.Tortevik.DorneDex.Log.Trace;
    using global::Net.Tortevik.DorneDex.Job.Core.Ext;
    using global::Net.Tortevik.DorneDex.Tools;
    using global::Net.Tortevik.Client.Common.SyncToGlobalDB;
    using global::Tortevik.Net.DorneDex.Service.Context;
    using global::Tortevik.Net.DorneDex.Service.PRINORA.ext;
    using JobCredentialsRequest = global::Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsRequest;
    using JobCredentialsShortInfo = global::Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsShortInfo;
    using JobStatus = global::PRINORA.Channel.Contract.DataContract.Enum.JobStatus;
    using SystemCredentials = global::Net.Tortevik.DorneDex.Job.Core.SystemCredentials;

    public partial class DesktopAppService : IDesktopAppService
    {
        /// <summary>
        /// Returns the stored credentials for the requested server types. When the filter is null
        /// or includes Local, it also adds an integrated-security entry for each locally discovered
        /// SQL server that has no stored local credential with the same name. For example, if "A"
        /// is stored as local and discovery finds "A" and "B", only "B" is added.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo[]> GetAllJobCredentials(SqlServerMeta.ServerType[] serverTypes)
        {
            Log.Debug("{0}. ServerTypes: \"{1}\"", nameof(GetAllJobCredentials), serverTypes);
            ResponseInfo<CredentialsShortInfo[]> info;
            try
            {
                JobCredentialsShortInfo[] credentials;
                // A null filter stays null and is passed unchanged to the loader. Otherwise the
                // loader gets its own copy of the array.
                var availableServerTypes = serverTypes?.ToArray();
                using (var db = new ContextDatabaseHandler(ServiceContext.Handler))
                    credentials = db.ClientContent.LoadAllJobCredentialsInfo(false, availableServerTypes);

                // A null filter counts as "all types", so local discovery runs in that case as
                // well.
                if (serverTypes == null || serverTypes.Contains(SqlServerMeta.ServerType.Local))
                {
                    // Null entries are dropped only from this comparison set, so the ServerType
                    // and Name checks below never read through a null reference.
                    var integratedCredentials = credentials.Where(info1 => info1 != null).ToArray();
                    // A discovered server is skipped only when a stored credential both evaluates
                    // to Local and has a name equal to it. The string comparison is the default
                    // ordinal, case-sensitive Equals, and a null stored name is compared as an
                    // empty string.
                    credentials = credentials.Union(SqlEnvironment.GetSqlServers().Where(
                        x =>
                            !integratedCredentials.Any(
                                x1 =>
                                    x1.ServerType.EvaluateServerType(x1.Name) == SqlServerMeta.ServerType.Local &&
                                    (x1.Name ?? string.Empty).Equals(x)))
                        .Select(
                        x => new LocalSqlJobCredentialsInfo()
                        {
                            Name = x,
                            IsIntegratedSecurity = true,
                        })).ToArray();
                }
                // Both the stored and the discovered entries are converted to the desktop contract
                // here, in one pass.
                info = new ResponseInfo<CredentialsShortInfo[]>(
                    credentials
                        .Select(x => x.ToDesktopData())
                        .ToArray()
                );
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAllJobCredentials));
                // Any exception from the database, discovery or conversion becomes a failed
                // response instead of propagating to the client.
                info = new ResponseInfo<CredentialsShortInfo[]>(ex);
            }

            Log.Debug($"{nameof(GetAllJobCredentials)}. Return: \"{info}\"");
            return info;
        }
        
        /// <summary>
        /// Loads a single job's credentials by wrapping the numeric id in a JobId request.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo> GetJobCredentials(int jobId)
        {
            Log.Debug($"{nameof(GetJobCredentials)}. JobId: \"{jobId}\"");
            ResponseInfo<CredentialsShortInfo> info;
            try
            {
                JobCredentialsShortInfo model;
                using (var db = new ContextDatabaseHandler(ServiceContext.Handler))
                    model = db.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = new JobId(jobId) });

                // A missing record returns an empty response with no payload rather than an error
                // response. Callers must therefore check the payload as well as the error.
                info = model == null
                    ? new ResponseInfo<CredentialsShortInfo> { }
                    : new ResponseInfo<CredentialsShortInfo>(model.ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetJobCredentials));
                info = new ResponseInfo<CredentialsShortInfo>(ex);
            }

            Log.Debug($"{nameof(GetJobCredentials)}. Return: \"{info}\"");
            return info;
        }

        /// <summary>
        /// Saves the converted credentials through the client content service. It returns the
        /// object the service gives back, converted to the desktop type, rather than echoing the
        /// input.
        /// </summary>
        public ResponseInfo<CredentialsShortInfo> SaveCredentials(CredentialsShortInfo credentialsInfo)
        {
            Log.Debug($"{nameof(SaveCredentials)}. CredentialsInfo: \"{credentialsInfo}\"");
            ResponseInfo<CredentialsShortInfo> info;
            try
            {
                var request = credentialsInfo.ToServiceData();
                info = new ResponseInfo<CredentialsShortInfo>(ServiceContext.ClientContentService.SaveJobCredentialsInfo(request).ToDesktopData());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(SaveCredentials));
                info = new ResponseInfo<CredentialsShortInfo>(ex);
            }

            Log.Debug($"{nameof(SaveCredentials)}. Return: \"{info}\"");
            return info;
        }

        /// <summary>
        /// The result is true whenever the service call completes without throwing. Failure is
        /// reported only through the exception-carrying response.
        /// </summary>
        public ResponseInfo<bool> DeleteCredentials(long id)
        {
            Log.Debug($"{nameof(DeleteCredentials)}. Id: \"{id}\"");
            ResponseInfo<bool> info;
            try
            {
                // The raw long id is wrapped in JobCredentialsId before being handed to the
                // service.
                ServiceContext.ClientContentService.DeleteJobCredentialsInfo(new JobCredentialsId(id));

                info = new ResponseInfo<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DeleteCredentials));
                info = new ResponseInfo<bool>(ex);
            }

            Log.Debug($"{nameof(DeleteCredentials)}. Return: \"{info}\"");
            return info;
        }

        /// <summary>
        /// Checks Windows account credentials by trying to impersonate them. Only the User logon
        /// type is actually checked; any other logon type reports success without a check.
        /// </summary>
        public ResponseInfo<TestResult> TestSystemCredentials(SystemCredentialsInfo systemCredentials)
        {
            Log.Debug($"{nameof(TestSystemCredentials)}. SystemCredentials: \"{systemCredentials}\"");
            ResponseInfo<TestResult> result;
            try
            {
                if (systemCredentials.LogOnType == global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.LogOnType.User)
                {
                    // Constructing the impersonation facade is the test itself. The using body is
                    // empty, so disposal ends the impersonation straight away.
                    using (new WindowsImpersonationContextFacade(
                        systemCredentials.DomainName,
                        systemCredentials.UserName,
                        systemCredentials.Password))
                    {
                    }
                }

                result = new ResponseInfo<TestResult>(new TestResult { IsSuccess = true, });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TestSystemCredentials));
                // Unlike the other catch blocks, this one returns a normal TestResult with
                // IsSuccess false and the full exception message. Callers therefore see a test
                // failure rather than a call failure.
                result = new ResponseInfo<TestResult>(new TestResult { IsSuccess = false, ErrorMessage = ex.GetFullMessage() });
            }

            Log.Debug($"{nameof(TestSystemCredentials)}. Return: \"{result}\"");
            return result;
        }

        /// <summary>
        /// Tests job credentials through the client content service, optionally while impersonating
        /// the supplied system account. The system credentials are built with the ProcessId taken
        /// from the converted job credentials.
        /// </summary>
        public ResponseInfo<TestResult> TestJobCredentials(CredentialsTestArgsInfo credentialsTestArgs)
        {
            Log.Debug($"{nameof(TestJobCredentials)}. CredentialsInfo: \"{credentialsTestArgs}\"");
            ResponseInfo<TestResult> result;
            try
            {
                JobCredentialsShortInfo info = credentialsTestArgs.Credentials.ToServiceData();
                // System credentials are optional. When absent, sc is null and no impersonation
                // happens.
                SystemCredentials sc = credentialsTestArgs.SystemCredentials?.ToServiceData(info.ProcessId);
                Log.Debug($"{nameof(TestJobCredentials)}. Running the test... Credentials: \"{info}\"; SysCredentials: \"{sc}\"");
                // Impersonate may return null. A using statement accepts null and simply skips
                // disposal, so the test then runs under the service's own identity.
                using (Impersonate(sc, info.IsIntegratedSecurity))
                {
                    // The service test runs inside the impersonation scope, so any connection it
                    // opens uses the impersonated account.
                    result = new ResponseInfo<TestResult>(ServiceContext.ClientContentService.TestJobCredentials(info).ToDesktopData());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(TestJobCredentials));
                result = new ResponseInfo<TestResult>(ex);
            }
            Log.Debug($"{nameof(TestJobCredentials)}. Return: \"{result}\"");
            return result;

            // Decides whether impersonation is needed. It returns null when there are no system
            // credentials, when the job uses integrated security, or when the logon type is
            // System.
            WindowsImpersonationContextFacade Impersonate(SystemCredentials sc, bool isIntegratedSecurity)
            {
                if (sc == null || isIntegratedSecurity || sc.LogOnType == global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType.System)
                    return null;

                // Relies on the conversion from SystemCredentials to UserCredentials to reach the
                // domain, user name, password and process id.
                UserCredentials userCredentials = sc;
                // At least one of user name or password must be non-empty; with both empty, no
                // impersonation is attempted.
                if (!string.IsNullOrEmpty(userCredentials.UserName) || !string.IsNullOrEmpty(userCredentials.Password))
                {
                    // The process id is passed only for logon types other than User. A User logon
                    // impersonates the account with a null process id.
                    return new WindowsImpersonationContextFacade(
                        userCredentials.Domain,
                        userCredentials.UserName,
                        userCredentials.Password,
                        sc.LogOnType == global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType.User ? null : userCredentials.ProcessId);
                }

                return null;
            }
        }

        /// <summary>
        /// Builds an example command line for the given credentials by delegating entirely to
        /// DesktopAppHandler.
        /// </summary>
        public ResponseInfo<string> GetCommantLineExample(CredentialsShortInfo jobCredentialsInfo)
        {
            Log.Debug($"{nameof(GetCommantLineExample)}. JobCredentialsInfo: \"{jobCredentialsInfo}\"");
            ResponseInfo<string> result;
            try
            {
                result = new ResponseInfo<string>(DesktopAppHandler.GetCommantLineExample(jobCredentialsInfo));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetCommantLineExample));
                result = new ResponseInfo<string>(ex);
            }

            Log.Debug($"{nameof(GetCommantLineExample)}. Return: \"{result}\"");
            return result;
        }

        /// <summary>
        /// Returns the same local SQL Server discovery list that GetAllJobCredentials uses to add
        /// integrated-security entries.
        /// </summary>
        public ResponseInfo<string[]> GetSqlSerevers()
        {
            Log.Debug($"{nameof(GetSqlSerevers)}");
            ResponseInfo<string[]> result;
            try
            {
                result = new ResponseInfo<string[]>(SqlEnvironment.GetSqlServers().ToArray());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetSqlSerevers));
                result = new ResponseInfo<string[]>(ex);
            }

            Log.Debug($"{nameof(GetSqlSerevers)}. Return: \"{result}\"");
            return result;
        }

        /// <summary>
        /// Returns one page of a job's backup runs. The offset and limit are passed straight to the
        /// routines database, and the page boundaries are decided there.
        /// </summary>
        public ResponseInfo<JobExecInfo[]> LoadJobExecHistory(long offset, int limit, int jobId)
        {
            Log.Debug($"{nameof(LoadJobExecHistory)}. JobId: \"{jobId}\"; Offset: \"{offset}\"; Limit: \"{limit}\"");
            ResponseInfo<JobExecInfo[]> info;
            try
            {
                JobExecInfo[] jobLogInfos;
                using (var routinesHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                    jobLogInfos = routinesHandler.LoadAllBakups(offset, limit, jobId).Select(
                        info1 =>
                        new JobExecInfo()
                            {
                                Id = info1.LocalBackupId.GetValueOrDefault(),
                                BackupType = info1.BackupType.ToDesktopData(),
                                JobStatus =
                                    info1.IsSuccess == null ? JobStatus.InProgress : (info1.IsSuccess.Value ? JobStatus.Successed : JobStatus.Error),
                                ObjectNoSuccessResult = info1.ObjectNoSuccessResult,
                                ObjectSuccessResult = info1.ObjectSuccessResult,
                                ObjectNoSuccess = info1.ObjectNoSuccess,
                                ObjectSuccess = info1.ObjectSuccess,
                                StartTime = info1.StartTime
                            }
                    ).ToArray();

                info = new ResponseInfo<JobExecInfo[]>(jobLogInfos);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadJobExecHistory));
                info = new ResponseInfo<JobExecInfo[]>(ex);
            }

            Log.Debug($"{nameof(LoadJobExecHistory)}. Return: \"{info}\"");
            return info;
        }

        /// <summary>
        /// Returns the total number of history rows for a job, to go with the paged
        /// LoadJobExecHistory. Here the job id is a long, while the paging method takes an int.
        /// </summary>
        public ResponseInfo<long> GetCountJobExecHistory(long jobId)
        {
            Log.Debug($"{nameof(GetCountJobExecHistory)}. JobId: \"{jobId}\"");
            ResponseInfo<long> info;
            try
            {
                long count;
                using (var routinesHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                    count = routinesHandler.GetCountHistoryJob(jobId);

                info = new ResponseInfo<long>(count);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetCountJobExecHistory));
                info = new ResponseInfo<long>(ex);
            }

            Log.Debug($"{nameof(GetCountJobExecHistory)}. Return: \"{info}\"");
            return info;
        }

        /// <summary>
        /// Builds the full detail view of one backup run: owning job and status, log records,
        /// per-object results and backup object info, plus the job name when the job still exists.
        /// </summary>
        public ResponseInfo<JobLogDetail> LoadJobLogDetail(long backupId)
        {
            Log.Debug($"{nameof(LoadJobLogDetail)}. BackupId: \"{backupId}\"");
            ResponseInfo<JobLogDetail> info;
            try
            {
                JobLogDetail result;
                using (var routinesHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                {
                    // The license state flag is passed into each log record conversion so that
                    // record conversion can take the knowledge-base URL permission into account.
                    var allowKnowleadgeBaseUrl = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.AllowKnowleadgeBaseUrl;
                    // GetBackupStatus supplies a pair: Item1 is the job id and Item2 is the run
                    // status, both used below.
                    var tuple = GetBackupStatus(backupId, routinesHandler);
                    result = new JobLogDetail()
                    {
                        JobId = tuple.Item1,
                        JobStatus = tuple.Item2,
                        JobLogRecords = routinesHandler.LoadJobBackupLogRecords(backupId, true, null).Select(@record => @record.ToDesktopData(allowKnowleadgeBaseUrl)).ToArray(),
                        JobBackupResultInfos = routinesHandler.LoadJobBackupObjectResultRecords(backupId, true, null).Select(x => x.ToDesktopData()).ToArray(),
                        JobBackupInfos = routinesHandler.LoadBackupObjectInfo(backupId, false).Select(info1 => info1.ToDesktopData(ServiceContext.Handler)).ToArray()
                    };
                    // Opened inside the routines handler's scope so that both handlers are
                    // available while the backup object info is rebuilt.
                    using (var contextDbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                    {
                        JobShortInfo shortInfo = contextDbHandler.Jobs.LoadJobShortInfo(new JobId(tuple.Item1));
                        // If the job no longer exists, JobName stays unset and the backup infos
                        // from the first conversion remain.
                        if (shortInfo != null)
                        {
                            result.JobName = shortInfo.Name;
                            // The backup object rows are loaded a second time and converted with
                            // the open context handler, replacing the earlier list.
                            result.JobBackupInfos = routinesHandler.LoadBackupObjectInfo(backupId, false).Select(info1 => info1.ToDesktopData(contextDbHandler)).ToArray();
                        }
                    }
                }

                info = new ResponseInfo<JobLogDetail>(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadJobLogDetail));
                info = new ResponseInfo<JobLogDetail>(ex);
            }

            Log.Debug($"{nameof(LoadJobLogDetail)}. Return: \"{info}\"");
            return info;
        }
    }
}
