/*
 * WCF service contract for reporting downloads: a begin/end pair for the whole download, a
 * begin/end pair per file and progress reports, plus a query for the trace interval. The begin
 * calls return run parameter objects; nothing in the contract enforces the call order.
 */
using Net.Tortevik.DorneDex.Log.Core;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Net.Tortevik.DorneDex.Log.Download
{
	[ServiceContract]
	public interface IDownloadTrace
    {
        [OperationContract]
        DownloadRunParameters BeginDownload(DownloadBeginInfo beginInfo);
        [OperationContract]
        void EndDownload(DownloadEndInfo endInfo, bool isRestoreProcess);

        [OperationContract]
        DownloadFileRunParameters BeginFileDownload(DownloadFileBeginInfo beginInfo, bool isRestoreProcess);

        /// <summary>
        /// The restore flag is passed here, to EndDownload and to BeginFileDownload, but not to
        /// BeginDownload or EndFileDownload.
        /// </summary>
        [OperationContract]
        void TraceDownload(DownloadProgressInfo progressInfo, bool isRetoreProcess);

        [OperationContract]
        double GetTraceInterval();

        [OperationContract]
        void EndFileDownload(DownloadFileEndInfo endInfo);
    }

    /// <summary>
    /// Has no DataContract attribute, unlike PrinoraDownloadEndStatus, though its members are marked
    /// EnumMember.
    /// </summary>
    public enum DownloadStatus : int
    {
        [EnumMember]
        Created = 0,
        [EnumMember]
        InProgress = 1,
        [EnumMember]
        Completed = 2,
        [EnumMember]
        Error = 3,
        [EnumMember]
        Canceled = 4
    }

    [DataContract]
    public enum PrinoraDownloadEndStatus : byte
    {
        [EnumMember]
        Compleate = 0,
        [EnumMember]
        Cancel = 1,
        [EnumMember]
        Error = 2
    }
}
