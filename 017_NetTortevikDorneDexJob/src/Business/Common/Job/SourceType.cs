/*
 * Whether a job's source is a database or a folder; it is int-based, not byte-based.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum SourceType
    {
        Database = 0, Folder = 1
    }
}
