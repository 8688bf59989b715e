/*
 * Two long sizes tied to a JobId, the argument ILogger.DeltaJob takes.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IJobDeltaRecord
    {
        long Size { get; set; }
        long ArchiveSize { get; set; }
        JobId JobId { get; set; }
    }
}
