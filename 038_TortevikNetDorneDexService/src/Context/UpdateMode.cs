/*
 * Byte-backed update modes: Auto is 0, Manually is 1 and Stable is 2.
 */
namespace Tortevik.Net.DorneDex.Service.Context
{
    public enum UpdateMode : byte
    {
        Auto = 0,
        Manually = 1,
        Stable = 2,
    }
}
