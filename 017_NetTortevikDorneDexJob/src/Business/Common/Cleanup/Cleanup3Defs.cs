/*
 * Fixed cleanup limits: a file-count threshold, a 3600-second (one hour) timeout and a trace batch
 * size of 4.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup
{
    public static class Cleanup3Defs
    {
        public const int FilesCountForActiveDebugMode = 512;
        public const int CleanupTimeoutSec = 3600;

        public const int TraceDeletedBackupObjectsBatchSize = 4;
    }
}
