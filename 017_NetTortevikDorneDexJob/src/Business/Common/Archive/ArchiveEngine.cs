/*
 * Choice values for the archiving engine, the archive format and the process priority of archive
 * work.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Archive
{
    public enum ArchiveEngine
    {
        EInternal = 0,
        E7Zip = 1
    }

    public enum ArchiveMethod
    {
        MZip = 0,
        M7Zip = 1
    }

    /// <summary>
    /// The numbers do not rise with priority: Idle is 1, High 2, BelowNormal 3.
    /// </summary>
    public enum CompressionPriority
    {
        Normal = 0,
        Idle = 1,
        High = 2,
        BelowNormal = 3,
        AboveNormal = 4,
    }
}
