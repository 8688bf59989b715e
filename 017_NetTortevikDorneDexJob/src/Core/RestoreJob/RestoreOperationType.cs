/*
 * Restore operation kinds, byte-backed, with explicit values 0 and 1.
 */
namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    public enum RestoreOperationType : byte
    {
        ByDestination = 0,
        ByFile = 1
    }
}
