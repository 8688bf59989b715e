/*
 * Wraps another exception, reusing its message and keeping it as the inner exception.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup
{
    public class CleanupFileException : Exception
    {
        public CleanupFileException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
