/*
 * WCF service contract for client-side content: saving, reading, testing and deleting job
 * credentials and connections, looking up user credentials and raw connection data, listing jobs,
 * reporting unhandled exceptions, and resolving kept-file and temp-file folders for a job. The
 * credential operations come in two forms. The JobCredentials* and DeleteConnection operations
 * exchange JobCredentialsShortInfo directly, while the *Connection* operations return
 * CredentialsShortInfo or strings wrapped in ResponseInfo. The JobShortInfo alias is resolved as
 * the summary above describes.
 */
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Core;
using JobShortInfo = Net.Tortevik.DorneDex.Log.Core.JobShortInfo;
using Net.Tortevik.DorneDex.Defs.Communication;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    /// <summary>
    /// WCF service contract. The alias makes JobShortInfo mean the Core type, so ListJobs names the
    /// PRINORA type through global::.
    /// </summary>
    [ServiceContract]
    public interface IClientContent
    {
        [OperationContract]
        JobCredentialsShortInfo SaveJobCredentialsInfo(JobCredentialsShortInfo info);

        [OperationContract]
        void DeleteJobCredentialsInfo(JobCredentialsId id);

        [OperationContract]
        JobCredentialsShortInfo GetJobCredentialsInfo(JobCredentialsRequest request);

        /// <summary>
        /// Takes a request and returns a JobCredentialsShortInfo rather than void, unlike
        /// DeleteJobCredentialsInfo, which takes only the id.
        /// </summary>
        [OperationContract]
        JobCredentialsShortInfo DeleteConnection(JobCredentialsRequest request);

        [OperationContract]
        UserCredentials GetUserCredentials(JobId jobId);

        [OperationContract]
        SqlConnectionRaw GetSqlConnectionRaw(JobCredentialsRequest request);

        [OperationContract]
        string GetJobCredentialsRaw(JobCredentialsRequest request);

        /// <summary>
        /// Filters by the given server types and pairs with the ResponseInfo-wrapped
        /// GetConnectionShortItems below.
        /// </summary>
        [OperationContract]
        JobCredentialsShortInfo[] GetJobCredentialsShortItems(ServerType[] serverTypes);

        [OperationContract]
        JobShortInfo[] GetLinkedJobsShort(JobCredentialsId jobCredentialsId);

        [OperationContract]
        JobCredentialsTestResult TestJobCredentials(JobCredentialsShortInfo jobCredentials);

        [OperationContract]
        void TraceUnhandledException(string message, string stackTrace);

        /// <summary>
        /// The Obsolete attribute has no message, so callers get a bare warning; ListJobs returns
        /// typed job entries instead of strings.
        /// </summary>
        [OperationContract, System.Obsolete]
        string[] GetJobList();

        [OperationContract]
        global::PRINORA.Channel.Contract.DataContract.JobShortInfo[] ListJobs();

        [OperationContract]
        ResponseInfo<CredentialsShortInfo> GetConnectionShortItems(ServerType[] serverTypes);

        [OperationContract]
        ResponseInfo<CredentialsShortInfo> GetConnection(long localId);

        [OperationContract]
        ResponseInfo<CredentialsShortInfo> SaveConnection(CredentialsShortInfo connection);

        [OperationContract]
        ResponseInfo<string> TestConnection(CredentialsShortInfo connection);

        /// <summary>
        /// workingDir defaults to null, so C# callers may pass only the job id.
        /// </summary>
        [OperationContract]
        ResponseInfo<string> GetKeepedFilesFolder(JobId jobId, string workingDir = null);

        [OperationContract]
        ResponseInfo<string> GetTempFilesFolder(JobId jobId, string workingDir = null);
    }
}
