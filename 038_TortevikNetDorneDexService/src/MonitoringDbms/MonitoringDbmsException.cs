/*
 * Exception whose only constructor requires both a message and the inner exception that caused it.
 */
using System;

namespace Tortevik.Net.DorneDex.Service.MonitoringDbms
{
    public class MonitoringDbmsException : Exception
    {
        public MonitoringDbmsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
