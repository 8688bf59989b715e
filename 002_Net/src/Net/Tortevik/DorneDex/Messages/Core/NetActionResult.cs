/*
 * Two outcome codes, where Success is zero and Failed is one.
 */
namespace Net.Tortevik.DorneDex.Messages.Core
{
    public enum NetActionResult
    {
        Success = 0,
        Failed = 1
    }
}
