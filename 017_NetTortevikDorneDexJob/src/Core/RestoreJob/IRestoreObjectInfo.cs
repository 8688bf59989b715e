/*
 * Object to restore, its new name, and a nullable renaming flag.
 */
namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    public interface IRestoreObjectInfo
    {
        string ObjectName { get; set; }

        string RenameTo { get; set; }

        bool? IsUseRenaming { get; set; }
    }
}
