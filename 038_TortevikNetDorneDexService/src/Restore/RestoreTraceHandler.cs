/*
 * Bridges the service's restore workflow to the remote restore-trace web service and keeps local
 * restore-file records in the routines database. Each remote call converts local data with
 * ToWebData, opens a fresh client through CreateClient inside WcfExtensions, and maps any reply
 * back with ToLocalData. BeginRestore is the one method that also touches the context database,
 * syncing job credentials locally before reporting the run start. The local-file methods never
 * contact the web service; each opens and disposes its own RoutinesDatabaseHandler on the shared
 * Context.Handler.
 */
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Web.Client;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Web.Client.RestoreTrace;
using System.Data.Common;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tortevik.Net.DorneDex.Service.Restore.Ext;
using NClientExt = Net.Tortevik.DorneDex.Context.Context.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Log.Routines;
using RestoreRunParameters = Net.Tortevik.DorneDex.Log.Restore.RestoreRunParameters;
using RestoreBeginInfo = Net.Tortevik.DorneDex.Log.Restore.RestoreBeginInfo;
using RestoreProgressInfo = Net.Tortevik.DorneDex.Log.Restore.RestoreProgressInfo;
using RestoreEndInfo = Net.Tortevik.DorneDex.Log.Restore.RestoreEndInfo;
using RestoreInfo = Net.Tortevik.DorneDex.Log.Restore.RestoreInfo;
using RestoreItemInfo = Net.Tortevik.DorneDex.Log.Restore.RestoreItemInfo;
using RestoreListRequest = Net.Tortevik.DorneDex.Log.Restore.RestoreListRequest;
using RestoreItemRequest = Net.Tortevik.DorneDex.Log.Restore.RestoreItemRequest;
using RestorePingInfo = Net.Tortevik.DorneDex.Log.Restore.RestorePingInfo;

namespace Tortevik.Net.DorneDex.Service.Restore
{
    class RestoreTraceHandler
    {
        public RestoreTraceHandler(ServiceContext context)
        {
            Context = context;
        }

        public ServiceContext Context { get; }

        public RestoreRunParameters BeginRestore(string agentKey, RestoreBeginInfo beginInfo)
        {
            // A JobCredentialsId is only built when beginInfo carries a value; otherwise it stays
            // null and no database work happens.
            var jobCredentialsId = !beginInfo.JobCredentialsId.HasValue ? null : new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobCredentialsId(beginInfo.JobCredentialsId.Value);
            if (jobCredentialsId != null)
            {
                using (var databaseHandler = new ContextDatabaseHandler(Context.Handler))
                {
                    // The credentials are synced to the local database before the web call, and
                    // the same object is then passed to ToWebData, so the request is built from
                    // the synced identifier.
                    jobCredentialsId.SyncToLocalDb(databaseHandler);
                }

            }
            // UsingF runs the lambda against a client produced by CreateClient and hands back the
            // lambda's result.
            var webRet = WcfExtensions.UsingF(
                CreateClient,
                client => client.BeginRestore(agentKey, beginInfo.ToWebData(jobCredentialsId)));
            // A null reply from the service passes through as null instead of being converted.
            return webRet?.ToLocalData();
        }

        public void TraceRestore(string agentKey, RestoreProgressInfo progressInfo)
        {
            // The progress data is converted before any client is created, so a conversion error
            // surfaces without a connection being opened.
            var webRestoreProgressInfo = progressInfo.ToWebData();
            WcfExtensions.UsingA(
                CreateClient,
                client => client.TraceRestore(agentKey, webRestoreProgressInfo));
        }

        public void EndRestore(string agentKey, RestoreEndInfo endInfo)
        {
            WcfExtensions.UsingA(
                CreateClient,
                client => client.EndRestore(agentKey, endInfo.ToWebData()));
        }

        public RestoreInfo GetInfoByMessageId(string agentKey, DataMessageRef messageRef)
        {
            var webInfo = WcfExtensions.UsingF(
                CreateClient,
                client => client.GetInfoByMessage(agentKey, messageRef));
            return webInfo?.ToLocalData();
        }

        public RestoreItemInfo[] GetRestoreItems(string agentKey, RestoreListRequest request)
        {
            var webInfos = WcfExtensions.UsingF(
                CreateClient,
                client => client.GetRestoreItems(agentKey, request.ToWebData()));
            // A null array from the service yields null rather than an empty array; each element
            // is otherwise converted one by one.
            return webInfos?.Select(x => x.ToLocalData()).ToArray();
        }

        public RestoreItemInfo GetRestoreItem(string agentKey, RestoreItemRequest request)
        {
            var webInfo = WcfExtensions.UsingF(
                CreateClient,
                client => client.GetRestoreItem(agentKey, request.ToWebData()));
            return webInfo?.ToLocalData();
        }

        public void PingRestore(string agentKey, RestorePingInfo info)
        {
            WcfExtensions.UsingA(
                CreateClient,
                client => client.PingRestore(agentKey, info.ToWebData()));
        }


        public void SaveLocalRestoreFile(LocalRestoreFileInfo fileInfo)
        {
            // A new database handler is opened per call and disposed when the using block ends, so
            // no connection outlives the call.
            using (var dbh = new RoutinesDatabaseHandler(Context.Handler))
            {
                dbh.SaveLocalRestoreFile(fileInfo);
            }
        }

        public void SaveLocalRestoreFiles(LocalRestoreFileInfo[] fileInfos)
        {
            using (var dbh = new RoutinesDatabaseHandler(Context.Handler))
            {
                dbh.SaveLocalRestoreFiles(fileInfos);
            }
        }

        public LocalRestoreFileInfo[] LoadLocalRestoreFiles(LocalRestoreFilesRequest request)
        {
            LocalRestoreFileInfo[] infos;
            using (var dbh = new RoutinesDatabaseHandler(Context.Handler))
            {
                // The loaded array is captured inside the using block and returned after the
                // handler has been disposed.
                infos = dbh.LoadLocalRestoreFiles(request);
            }
            return infos;
        }

        public void DeleteLocalRestoreFiles(LocalRestoreFilesRequest request)
        {
            using (var dbh = new RoutinesDatabaseHandler(Context.Handler))
            {
                dbh.DeleteLocalRestoreFiles(request);
            }
        }

        /// <summary>
        /// Called once per remote operation, so every web request gets its own client instance.
        /// </summary>
        protected RestoreTraceClient CreateClient()
        {
            return global::Net.Tortevik.DorneDex.Web.Client.Model.ServiceProvider.CreateRestoreTraceClient();
        }
    }
}
