/*
 * Byte-sized choice of the account a job logs on with; zero is Service.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum LogOnType : byte
    {
        Service = 0, Custom = 1
    }
}
