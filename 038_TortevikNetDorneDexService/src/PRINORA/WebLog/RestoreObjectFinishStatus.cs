/*
 * Byte-backed finish states for a restored object, from Unknown (0) to Failed (5).
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
    internal enum RestoreObjectFinishStatus : byte
    {
        Unknown = 0,
        Restored = 1,
        SkippedLogShipping = 2,
        InitialLogShipping = 3,
        LogShipping = 4,
        Failed = 5,
    }
}
