/*
 * Byte-backed advanced log level, with Debug as 0 and Trace as 1.
 */
namespace Tortevik.Net.DorneDex.Service.State.States.Business
{
    public enum PrinoraAdvancedLogLevel : byte
    {
        Debug = 0,
        Trace = 1,
    }
}
