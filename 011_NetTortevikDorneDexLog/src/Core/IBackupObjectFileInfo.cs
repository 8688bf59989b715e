/*
 * Describes a backup file; nullable existence and size may be left unset.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IBackupObjectFileInfo
    {
        string FileName { get; set; }
        string Id { get; set; }
        bool? Exist { get; set; }
        long? FileSize { get; set; }
    }
}
