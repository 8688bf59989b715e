/*
 * Byte-sized job kinds; zero means the kind is unknown.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum JobType : byte
    {
        Unknown = 0, Backup = 1, Maintenance = 2, Restore = 3
    }
}
