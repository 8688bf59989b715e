/*
 * Exposes the client-content operations as a WCF service, mostly by forwarding each call with the
 * shared ServiceContext to ClientContentHandler or JobCredentialsExt. The connection and folder
 * members do the work inside try/catch, log on entry and exit, and return a ResponseInfo that
 * carries either the value or the caught exception, so failures reach the caller as data instead
 * of as faults. SaveConnection and TestConnection convert the desktop CredentialsShortInfo with
 * ToServiceData and then call the IClientContent service reached through Context. GetConnection
 * loads directly through a ContextDatabaseHandler built on Context.Handler. The only state is the
 * read-only Context, set in the constructor.
 */
using System;
using System.ServiceModel;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Net.Tortevik.DorneDex.Tools;
using NLog;
using Tortevik.Net.DorneDex.Service.Client.Content.Ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.SqlServerMeta;
using JobCredentialsTestResult = Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsTestResult;

namespace Tortevik.Net.DorneDex.Service.Client.Content
{
    /// <summary>
    /// One instance serves every call, and calls may run at the same time, so anything added as
    /// instance state must tolerate concurrent access; the read-only Context is the only state
    /// shown.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class ClientContentService : IClientContent
    {
        public ClientContentService(ServiceContext context)
        {
            Context = context;
        }
        //----------------------------------------------------------------------

        // IClientContent

        public JobCredentialsShortInfo SaveJobCredentialsInfo(JobCredentialsShortInfo info)
        {
            // The same true flag is passed by the save, delete and DeleteConnection forwards;
            // ClientContentHandler defines what it does.
            return ClientContentHandler.SaveJobCredentialsInfo(Context, info, true);
        }

        public void DeleteJobCredentialsInfo(JobCredentialsId id)
        {
            ClientContentHandler.DeleteJobCredentialsInfo(Context, id, true);
        }

        public JobCredentialsShortInfo GetJobCredentialsInfo(JobCredentialsRequest request)
        {
            return ClientContentHandler.GetJobCredentialsInfo(Context, request);
        }

        public JobCredentialsShortInfo DeleteConnection(JobCredentialsRequest request)
        {
            return ClientContentHandler.DeleteConnection(Context, request, true);
        }

        public UserCredentials GetUserCredentials(JobId jobId)
        {
            return ClientContentHandler.GetUserCredentials(Context, jobId);
        }

        public SqlConnectionRaw GetSqlConnectionRaw(JobCredentialsRequest request)
        {
            return ClientContentHandler.GetSqlConnectionRaw(Context, request);
        }

        public string GetJobCredentialsRaw(JobCredentialsRequest request)
        {
            return ClientContentHandler.GetJobCredentialsRaw(Context, request);
        }

        public JobCredentialsShortInfo[] GetJobCredentialsShortItems(Tortevik.SqlServerMeta.ServerType[] serverTypes)
        {
            return ClientContentHandler.GetJobCredentialsShortItems(Context, serverTypes);
        }

        public global::Net.Tortevik.DorneDex.Log.Core.JobShortInfo[] GetLinkedJobsShort(JobCredentialsId jobCredentialsId)
        {
            return ClientContentHandler.GetLinkedJobsShort(Context, jobCredentialsId);
        }

        public JobCredentialsTestResult TestJobCredentials(JobCredentialsShortInfo jobCredentials)
        {
            // Test picks a test path by the runtime credentials type. Connection and folder
            // failures come back as a result with IsSuccess false, but an unsupported type throws
            // InvalidOperationException out of this call.
            return JobCredentialsExt.Test(jobCredentials, Context);
        }

        public void TraceUnhandledException(string message, string stackTrace)
        {
            return;
        }

        public string[] GetJobList()
        {
            return ClientContentHandler.GetJobNameList(Context);
        }

        public global::PRINORA.Channel.Contract.DataContract.JobShortInfo[] ListJobs()
        {
            return ClientContentHandler.ListJobs(Context);
        }

        public ResponseInfo<CredentialsShortInfo> GetConnectionShortItems(Tortevik.SqlServerMeta.ServerType[] serverTypes)
        {
            return null;
        }
        public ResponseInfo<CredentialsShortInfo> GetConnection(long localId)
        {
            var log = Log;
            log.Debug("{0}. Begin. LocalId: \"{1}\".", nameof(GetConnection), localId);

            ResponseInfo<CredentialsShortInfo> result;
            try
            {
                JobCredentialsShortInfo val;

                // The handler is disposed as soon as the load finishes, so the conversion below
                // runs without holding it.
                using (var ch = new ContextDatabaseHandler(Context.Handler))
                {
                    var request = new JobCredentialsRequest { JobCredentialsId = new JobCredentialsId(localId) };
                    val = ch.ClientContent.LoadJobCredentialsInfo(request);
                }

                // The cast to object forces a plain reference check, so any == overload on the
                // credentials type cannot affect it. If nothing is found the caller gets an empty
                // ResponseInfo, not an error. Otherwise it gets the record converted to the
                // desktop shape.
                result = (object)val == null ? new ResponseInfo<CredentialsShortInfo>() : new ResponseInfo<CredentialsShortInfo>(val.ToDesktopData());
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetConnection));

                // Any failure in the lookup or the conversion is returned as a ResponseInfo
                // holding the exception, and this method does not throw.
                result = new ResponseInfo<CredentialsShortInfo>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetConnection), result);
            return result;
        }

        public ResponseInfo<CredentialsShortInfo> SaveConnection(CredentialsShortInfo connection)
        {
            var log = Log;
            log.Debug("{0}. Begin. Connection: \"{1}\".", nameof(SaveConnection), connection);

            ResponseInfo<CredentialsShortInfo> result;
            try
            {
                var obj = connection.ToServiceData();
                // The saved info returned by the service, not the input, is converted back. The
                // caller therefore sees whatever the save assigned or changed.
                result = new ResponseInfo<CredentialsShortInfo>(Context.ClientContentService.SaveJobCredentialsInfo(obj).ToDesktopData());
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SaveConnection));

                result = new ResponseInfo<CredentialsShortInfo>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(SaveConnection), result);
            return result;
        }

        public ResponseInfo<string> TestConnection(CredentialsShortInfo connection)
        {
            var log = Log;
            log.Debug("{0}. Connection: \"{1}\".", nameof(TestConnection), connection);

            ResponseInfo<string> result;
            try
            {
                var origConnection = connection.ToServiceData();
                var testResult = Context.ClientContentService.TestJobCredentials(origConnection);
                // Success is signalled by a null value, and failure by the error message as the
                // value, both in a normal ResponseInfo. The caller must check the string, because
                // only exceptions, such as an unsupported credentials type, produce an
                // exception-carrying response.
                result = new ResponseInfo<string>(testResult.IsSuccess ? null : testResult.ErrorMessage);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(TestConnection));

                result = new ResponseInfo<string>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(TestConnection), result);
            return result;
        }

        /// <summary>
        /// workingDir is optional and is passed through unchanged to the handler, together with the
        /// job and context.
        /// </summary>
        public ResponseInfo<string> GetKeepedFilesFolder(JobId jobId, string workingDir = null)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetKeepedFilesFolder), jobId);

            ResponseInfo<string> result;
            try
            {
                var val = ClientContentHandler.GetKeepedFilesFolder(jobId, Context, workingDir);
                result = new ResponseInfo<string>(val);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetKeepedFilesFolder));

                result = new ResponseInfo<string>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetKeepedFilesFolder), result);
            return result;
        }

        public ResponseInfo<string> GetTempFilesFolder(JobId jobId, string workingDir = null)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(GetTempFilesFolder), jobId);

            ResponseInfo<string> result;
            try
            {
                var val = ClientContentHandler.GetTempFilesFolder(jobId, Context, workingDir);
                result = new ResponseInfo<string>(val);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetTempFilesFolder));

                result = new ResponseInfo<string>(ex);
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetTempFilesFolder), result);
            return result;
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced; every member reaches the database,
        /// the handlers and the other services through it.
        /// </summary>
        public ServiceContext Context { get; }
        //----------------------------------------------------------------------

        private static Logger Log
        {
            get
            {
                // The logger is looked up on each access, so each method reads it once into a
                // local and reuses it.
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
