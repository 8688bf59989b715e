/*
 * Byte-backed email results from 0 to 2: Success, Failed and FailedRetry.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.Email
{
    public enum EmailResultType : byte
    {
        Success = 0,
        Failed = 1,
        FailedRetry = 2,
    }
}
