/*
 * Answers client-content requests about job credentials, connections, job lists and working
 * folders by handing each call to static helpers along with the ServiceContext given at
 * construction. Most methods pass their arguments straight through and return the helper's result,
 * so any exception reaches the caller as a service fault. The two folder methods work differently:
 * they log entry and exit, and wrap either the folder path or the caught exception in a
 * ResponseInfo, so their failures come back as data.
 */
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using Tortevik.Net.DorneDex.Service.Client.Content;
using Tortevik.Net.DorneDex.Service.Client.Content.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using System;
using System.ServiceModel;
using NLog;
using Tortevik.SqlServerMeta;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using JobShortInfo = Net.Tortevik.DorneDex.Log.Core.JobShortInfo;
using JobCredentialsTestResult = Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsTestResult;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService
{
    /// <summary>
    /// A single instance handles all calls concurrently, and its only state is the ServiceContext
    /// set once in the constructor.
    /// </summary>
    [ServiceBehavior(InstanceContextMode =
    InstanceContextMode.Single, ConcurrencyMode= ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class LocalClientContentService : IClientContent
    {
        
        public LocalClientContentService(ServiceContext serviceContext)
        {
            // Failing fast here lets every later delegate call assume a non-null context.
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        public ServiceContext ServiceContext { get; }

        public JobCredentialsShortInfo SaveJobCredentialsInfo(JobCredentialsShortInfo info)
        {
            return ClientContentHandler.SaveJobCredentialsInfo(ServiceContext, info);
        }

        public void DeleteJobCredentialsInfo(JobCredentialsId id)
        {
            ClientContentHandler.DeleteJobCredentialsInfo(ServiceContext, id);
        }

        public JobCredentialsShortInfo GetJobCredentialsInfo(JobCredentialsRequest request)
        {
            return ClientContentHandler.GetJobCredentialsInfo(ServiceContext, request);
        }

        public JobCredentialsShortInfo DeleteConnection(JobCredentialsRequest request)
        {
            return ClientContentHandler.DeleteConnection(ServiceContext, request);
        }

        public UserCredentials GetUserCredentials(JobId jobId)
        {
            return ClientContentHandler.GetUserCredentials(ServiceContext, jobId);
        }

        public SqlConnectionRaw GetSqlConnectionRaw(JobCredentialsRequest request)
        {
            return ClientContentHandler.GetSqlConnectionRaw(ServiceContext, request);
        }

        public string GetJobCredentialsRaw(JobCredentialsRequest request)
        {
            return ClientContentHandler.GetJobCredentialsRaw(ServiceContext, request);
        }

        public JobCredentialsShortInfo[] GetJobCredentialsShortItems(ServerType[] serverTypes)
        {
            return ClientContentHandler.GetJobCredentialsShortItems(ServiceContext, serverTypes);
        }

        public JobShortInfo[] GetLinkedJobsShort(JobCredentialsId jobCredentialsId)
        {
            return ClientContentHandler.GetLinkedJobsShort(ServiceContext, jobCredentialsId);
        }

        public JobCredentialsTestResult TestJobCredentials(JobCredentialsShortInfo jobCredentials)
        {
            // Testing runs through the extension on the credentials object itself, with the
            // context supplied; the argument is not checked for null here.
            return jobCredentials.Test(ServiceContext);
        }

        public void TraceUnhandledException(string message, string stackTrace)
        {
            // Client-side unhandled errors go to the same silent log path that the trace service
            // uses for error and warning entries.
            SilentLogHandler.TraceAppError(ServiceContext, message, stackTrace);
        }

        public string[] GetJobList()
        {
            // Returns job names only, while ListJobs below returns the contract's short job
            // records.
            return ClientContentHandler.GetJobNameList(ServiceContext);
        }

        public global::PRINORA.Channel.Contract.DataContract.JobShortInfo[] ListJobs()
        {
            return ClientContentHandler.ListJobs(ServiceContext);
        }

        public ResponseInfo<CredentialsShortInfo> GetConnectionShortItems(ServerType[] serverTypes)
        {
            return null;
        }

        public ResponseInfo<CredentialsShortInfo> GetConnection(long localId)
        {
            return null;
        }

        public ResponseInfo<CredentialsShortInfo> SaveConnection(CredentialsShortInfo connection)
        {
            return null;
        }

        public ResponseInfo<string> TestConnection(CredentialsShortInfo connection)
        {
            return null;
        }

        /// <summary>
        /// The property is expression-bodied, so the logger is looked up on every access instead of
        /// being stored in a field.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        public ResponseInfo<string> GetKeepedFilesFolder(JobId jobId, string workingDir = null)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetKeepedFilesFolder), jobId);
            ResponseInfo<string> result;
            // Any exception from the helper is logged and packed into the response, so helper
            // failures never escape this method as exceptions.
            try
            {
                // The argument order differs from the other helper calls: jobId comes before the
                // context, and workingDir, null by default, is passed on unchanged.
                result = new ResponseInfo<string>(ClientContentHandler.GetKeepedFilesFolder(jobId, ServiceContext, workingDir));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetKeepedFilesFolder));
                result = new ResponseInfo<string>(ex);
            }
            // The response object itself is logged, whether it holds a path or an error.
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetKeepedFilesFolder), result);
            return result;
        }
        
        public ResponseInfo<string> GetTempFilesFolder(JobId jobId, string workingDir = null)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetTempFilesFolder), jobId);
            ResponseInfo<string> result;
            try
            {
                // Follows the same pattern as the kept-files folder: exceptions are logged and
                // returned inside the response instead of propagating.
                result = new ResponseInfo<string>(ClientContentHandler.GetTempFilesFolder(jobId, ServiceContext, workingDir));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetTempFilesFolder));
                result = new ResponseInfo<string>(ex);
            }
            Log.Debug("{0}. Return: \"{1}\".", nameof(GetTempFilesFolder), result);
            return result;
        }
    }
}
