/*
 * Log levels valued 1 to 4 in rising order; no member equals 0, the value of default(Severity).
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    public enum Severity : int
    {
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4
    }
}
