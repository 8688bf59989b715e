/*
 * Manages job credentials, SQL connection records, job listings and per-job working folders for
 * the service. Each database access opens its own ContextDatabaseHandler and disposes it before
 * the method goes on. Save and delete keep the local record and, when notifyDornedex is set, a
 * server copy in step, reaching the server through a WCF client from CreateClient run by
 * WcfExtensions. Save derives a version from the stored record and the incoming name to decide
 * whether a server post is needed. The folder helpers load the job and its credentials, then build
 * the path inside ImpersonateAsJob and rethrow any exception it reports.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Tortevik.Net.DorneDex.Service.Client.Content.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.ClientContent;
using Net.Tortevik.DorneDex.Web.Client.Model;
using NLog;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using DorneDex.Destination.Provider.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using JobCredentialsShortInfo = Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsShortInfo;
using ElementInfoCore = Net.Tortevik.DorneDex.Messages.Data.Common.ElementInfo;
using JobShortInfoLog = Net.Tortevik.DorneDex.Log.Core.JobShortInfo;
using ElementInfoBase = PRINORA.Channel.Contract.DataContract.ElementInfo;
using JobShortInfo = PRINORA.Channel.Contract.DataContract.JobShortInfo;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tortevik.Net.DorneDex.Service.Client.Content
{
    internal static class ClientContentHandler
    {
        /// <summary>
        /// Saves a credentials record locally and, when notifyDornedex is set, on the server too. The
        /// info object is changed in place and also returned.
        /// </summary>
        public static JobCredentialsShortInfo SaveJobCredentialsInfo(ServiceContext serviceContext, JobCredentialsShortInfo info, bool notifyDornedex = true)
        {
            Log.Debug("{0}. Begin. Info: \"{1}\"; NotifyDornedex: \"{2}\".", nameof(SaveJobCredentialsInfo), info, notifyDornedex);

            JobCredentialsShortInfo loadedInfo;
            // A null Id skips the lookup, so the record is handled as new: version starts from 0
            // and a server post is always made when notifyDornedex is set.
            if (info.Id == null)
            {
                loadedInfo = null;
            }
            else
            {
                // Looks up the stored record by the incoming Id. When nothing is found, the next
                // line sets info.Id to null, so a stale id is dropped and the record is treated as
                // new from here on.
                using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                    loadedInfo = dbHandler.ClientContent.LoadJobCredentialsInfo(info.Id);

                info.Id = loadedInfo?.Id;
            }

            Log.Debug("{0}. SavedInfo: \"{1}\".", nameof(SaveJobCredentialsInfo), loadedInfo);

            // Version is rebuilt from the stored copy, not taken from the caller. For example,
            // with a stored Version of 4, the same name keeps 4 and a new name gives 5. A new
            // record with a non-null name ends up at 1.
            info.Version = loadedInfo?.Version ?? 0;
            if (info.Name != loadedInfo?.Name)
                info.Version++;

            if (notifyDornedex)
            {
                // The server is only contacted for a new record or a changed name. An existing
                // record whose name is unchanged keeps its current GlobalId with no network call.
                if (loadedInfo == null || loadedInfo.Version != info.Version)
                {
                    Log.Debug("{0}. Post info to server.", nameof(SaveJobCredentialsInfo));

                    var webInfo = info.ToWebData();

                    // UsingF returns the server's result, which is the global id for the posted
                    // record. The lambda sends the agent key with the web form of the info.
                    var globalId = WcfExtensions.UsingF(CreateClient, client =>
                    {
                        return client.SaveJobCredentials(serviceContext.AgentIdentificator.AgentKey, webInfo);
                    }, true, 3);

                    // A record with no id gets a fresh JobCredentialsId with local id 0 and the
                    // server's global id. An existing id only has its GlobalId updated in place.
                    if (info.Id == null)
                        info.Id = new JobCredentialsId(0, globalId);
                    else
                        info.Id.GlobalId = globalId;
                }
            }

            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                Log.Debug("{0}. Save the job credentials. Info: \"{1}\".", nameof(SaveJobCredentialsInfo), info);
                // The id returned by the local save replaces info.Id, so the caller receives the
                // id as the local database assigned it. When notifyDornedex is false, info.Id may
                // still be null when it is passed here.
                info.Id = dbHandler.ClientContent.SaveJobCredentials(info);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(SaveJobCredentialsInfo), info);

            return info;
        }

        /// <summary>
        /// Deletes a credentials record on the server, when notifyDornedex is set, and then in the
        /// local database. The id object may be filled in from the local database on the way.
        /// </summary>
        public static void DeleteJobCredentialsInfo(ServiceContext serviceContext, JobCredentialsId id, bool notifyDornedex = true)
        {
            Log.Debug("{0}. Begin. JobCredentialsId: \"{1}\".", nameof(DeleteJobCredentialsInfo), id);

            try
            {
                Log.Debug("{0}. Deleting the job credentials on server... JobCredentialsId: \"{1}\".", nameof(DeleteJobCredentialsInfo), id);

                if (notifyDornedex)
                {
                    // A GlobalId of 0 means the server id is not known yet. It must be filled in
                    // before the server delete, or the server would be asked to delete id 0.
                    if (id.GlobalId == 0)
                    {
                        using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                            id.SyncToLocalDb(dbHandler);
                    }

                    WcfExtensions.UsingA(CreateClient, client =>
                    {
                        client.DeleteJobCredentials(serviceContext.AgentIdentificator.AgentKey, id.GlobalId);
                    }, true, 3);
                }
            }
            catch (Exception e)
            {
                // Server errors whose message starts with this code are only logged at debug level
                // and swallowed, so the local delete below still runs. Any other error is logged
                // and rethrown, leaving the local record in place.
                if (e.Message.StartsWith("PSB:0009"))
                    Log.Debug(e, "{0}. Failed to delete the job credentials id on server.", nameof(DeleteJobCredentialsInfo));
                else
                {
                    Log.Error(e, "{0}. Failed to delete the job credentials id on server.", nameof(DeleteJobCredentialsInfo));
                    throw;
                }
            }

            // Reached after a successful or swallowed server delete, and also directly when
            // notifyDornedex is false.
            Log.Debug("{0}. Deleting the job credentials in local database... JobCredentialsId: \"{1}\".", nameof(DeleteJobCredentialsInfo), id);

            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                dbHandler.ClientContent.DeleteJobCredentials(id);

            Log.Debug("{0}. Return.", nameof(DeleteJobCredentialsInfo));
        }

        /// <summary>
        /// Single read through a short-lived handler. The result is whatever LoadJobCredentialsInfo
        /// returns for the request.
        /// </summary>
        public static JobCredentialsShortInfo GetJobCredentialsInfo(ServiceContext serviceContext, JobCredentialsRequest request)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.ClientContent.LoadJobCredentialsInfo(request);
        }

        public static UserCredentials GetUserCredentials(ServiceContext serviceContext, JobId jobId)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.Jobs.LoadJobCredentials(jobId);
        }

        /// <summary>
        /// Loads the record first so its Id can drive the delete. When no record matches, nothing
        /// is deleted and null is returned. Otherwise the deleted record is returned.
        /// </summary>
        public static JobCredentialsShortInfo DeleteConnection(ServiceContext serviceContext, JobCredentialsRequest request, bool notifyDornedex = true)
        {
            JobCredentialsShortInfo connection = GetJobCredentialsInfo(serviceContext, request);

            if (connection != null)
                DeleteJobCredentialsInfo(serviceContext, connection.Id, notifyDornedex);

            return connection;
        }

        public static List<Tuple<LocalSqlJobCredentialsInfo, int>> GetJobsCredentials(ServiceContext serviceContext)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.ClientContent.LoadCredentialsFromJob();
        }

        /// <summary>
        /// Deserializes the stored connection text into T. When that text is null or empty,
        /// default(T) is returned, which is null for reference types.
        /// </summary>
        public static T GetSqlConnection<T>(ServiceContext serviceContext, JobCredentialsRequest request) where T : IDatabaseConnectionInfo
        {
            var connection = GetSqlConnectionRaw(serviceContext, request);

            if (!string.IsNullOrEmpty(connection.SqlConnection))
            {
                return XDataSerializer.LoadInstance<T>(connection.SqlConnection, true);
            }

            return default;
        }

        public static SqlConnectionRaw GetSqlConnectionRaw(ServiceContext serviceContext, JobCredentialsRequest request)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.ClientContent.LoadSqlConnection(request);
        }

        /// <summary>
        /// Same pattern as GetSqlConnection, for the job credentials text. Null or empty stored
        /// text gives null rather than an exception.
        /// </summary>
        public static JobCredentials GetJobCredentials(ServiceContext serviceContext, JobCredentialsRequest request)
        {
            var jobCredentials = GetJobCredentialsRaw(serviceContext, request);

            if (!string.IsNullOrEmpty(jobCredentials))
                return XDataSerializer.LoadInstance<JobCredentials>(jobCredentials, true);

            return null;
        }

        public static string GetJobCredentialsRaw(ServiceContext serviceContext, JobCredentialsRequest request)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.ClientContent.LoadJobCredentials(request);
        }

        public static void SetJobCredentials(ServiceContext serviceContext, JobId jobId, JobCredentialsId jobCredentialsId)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                dbHandler.Jobs.SetJobCredentials(jobId, jobCredentialsId);
        }

        /// <summary>
        /// Passes the server type filter straight to the database layer.
        /// </summary>
        public static JobCredentialsShortInfo[] GetJobCredentialsShortItems(ServiceContext serviceContext, ServerType[] serverTypes)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.ClientContent.LoadAllJobCredentialsShortInfo(serverTypes);
        }

        public static JobShortInfoLog[] GetLinkedJobsShort(ServiceContext serviceContext, JobCredentialsId jobCredentialsId)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.ClientContent.LoadLinkedJobsShort(jobCredentialsId);
        }

        /// <summary>
        /// Returns only the names of all jobs, in the order GetJobs yields them.
        /// </summary>
        public static string[] GetJobNameList(ServiceContext serviceContext)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
                return dbHandler.Jobs.GetJobs().Select(info => info.Name).ToArray();
        }

        /// <summary>
        /// Both handlers stay open until the array is built. ToArray forces the lazy Select to run
        /// while they are still undisposed.
        /// </summary>
        public static JobShortInfo[] ListJobs(ServiceContext serviceContext)
        {
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
            using (var routinesDatabaseHandler = new RoutinesDatabaseHandler(serviceContext.Handler))
            {
                return dbHandler.Jobs.GetJobs().Select(x =>
                {
                    return new JobShortInfo
                    {
                        JobId = x.Id.LocalId,
                        JobName = x.Name,
                        JobStatus = DesktopAppHandler.GetJobStatus(serviceContext, x.Id, routinesDatabaseHandler),
                        JobType = (JobType)x.JobType,
                        NextStartTime = serviceContext.JobTraceSerivce.GetNextExecution(x.Id)?.BackupTime.ToLocalTime(),
                        ElementInfo = x.ElementInfo?.ToDesktopData()
                    };
                }).ToArray();
            }
        }

        public static string GetKeepedFilesFolder(JobId jobId, ServiceContext serviceContext, string workingDir = null)
        {
            JobShortInfoLog jobShortInfo;
            JobCredentialsShortInfo jobCredentialsShortInfo;
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                // Only the local id of the caller's JobId is used for the lookup.
                jobShortInfo = dbHandler.Jobs.LoadJobShortInfo(new JobId(jobId.LocalId));

                // Credentials are only looked up when the job exists, using the loaded job's own
                // id.
                jobCredentialsShortInfo = jobShortInfo == null ? null : dbHandler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = jobShortInfo.Id });
            }

            JobCredentials jobsCredentials;
            IDatabaseConnectionInfo connectionInfo;
            if (jobCredentialsShortInfo == null)
            {
                jobsCredentials = null;
                connectionInfo = null;
            }
            else
            {
                // ExtractExt splits the stored credentials. Only connectionInfo is used further
                // on, to shape the job subfolder.
                jobCredentialsShortInfo.ExtractExt(out jobsCredentials, out connectionInfo);
            }

            // The job's Oid must be non-empty and in a form Guid.Parse accepts. Otherwise
            // Guid.Parse throws a FormatException.
            if (string.IsNullOrEmpty(jobShortInfo.Oid))
                throw new InvalidOperationException($"Job open id is not specified. JobId: \"{jobShortInfo.Id}\".");

            var jobOid = Guid.Parse(jobShortInfo.Oid);
            var path = string.Empty;


            // ImpersonateAsJob reports failure through its return value and out parameter. Here
            // that exception is rethrown, so a caller never gets the empty initial path.
            if (!serviceContext.Handler.ImpersonateAsJob(jobId.LocalId, () =>
            {
                // Builds the common backup folder, optionally under workingDir, then a subfolder
                // for the job's Guid and connection info, and returns its full path.
                path = WorkingFolders.GetCommonBackupFolder(null, workingDir: workingDir).CreateJobSubFolder(jobOid, connectionInfo).FullName;
            }, out var exception))
            {
                throw exception;
            }

            return path;
        }

        public static string GetTempFilesFolder(JobId jobId, ServiceContext serviceContext, string workingDir = null)
        {
            JobShortInfoLog jobShortInfo;
            JobCredentialsShortInfo jobCredentialsShortInfo;
            using (var dbHandler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                // Same loading steps as GetKeepedFilesFolder. The credentials are extracted, but
                // the resulting path below depends only on the job's Oid.
                jobShortInfo = dbHandler.Jobs.LoadJobShortInfo(new JobId(jobId.LocalId));

                jobCredentialsShortInfo = jobShortInfo == null ? null : dbHandler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = jobShortInfo.Id });
            }

            JobCredentials jobsCredentials;
            IDatabaseConnectionInfo connectionInfo;
            if (jobCredentialsShortInfo == null)
            {
                jobsCredentials = null;
                connectionInfo = null;
            }
            else
            {
                jobCredentialsShortInfo.ExtractExt(out jobsCredentials, out connectionInfo);
            }

            // The Oid check and Guid.Parse still run here, so an Oid that is empty or not a valid
            // Guid throws before any folder is resolved.
            if (string.IsNullOrEmpty(jobShortInfo.Oid))
                throw new InvalidOperationException($"Job open id is not specified. JobId: \"{jobShortInfo.Id}\".");

            var jobOid = Guid.Parse(jobShortInfo.Oid);
            var path = string.Empty;

            if (!serviceContext.Handler.ImpersonateAsJob(jobId.LocalId, () =>
            {
                // Calls the GetCommonBackupFolder overload that takes the Oid string and returns
                // the path directly. The workingDir argument does not take part in this path.
                path = WorkingFolders.GetCommonBackupFolder(jobShortInfo.Oid);
            }, out var exception))
            {
                throw exception;
            }

            return path;
        }

        /// <summary>
        /// Factory handed to the WcfExtensions calls in save and delete, which obtain the client
        /// from ServiceProvider through it.
        /// </summary>
        private static ClientContentClient CreateClient()
        {
            return ServiceProvider.CreateClientContentClient();
        }

        /// <summary>
        /// Expression-bodied property: every Log access calls GetCurrentClassLogger again rather
        /// than reading a stored field.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
