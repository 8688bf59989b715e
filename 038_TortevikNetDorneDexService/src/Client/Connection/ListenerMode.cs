/*
 * Byte-backed listener modes, with zero as the Unknown default.
 */
namespace Tortevik.Net.DorneDex.Service.Client.Connection {
    public enum ListenerMode : byte {
        Unknown = 0,
        Quiet = 1,
        Intensive = 2,
    }
}
