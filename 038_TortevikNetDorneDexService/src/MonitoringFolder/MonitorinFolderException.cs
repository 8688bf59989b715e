/*
 * Exception carrying a message plus the inner exception that caused it.
 */
using System;

namespace Tortevik.Net.DorneDex.Service.MonitoringFolder
{
    public class MonitorinFolderException : Exception
    {
        public MonitorinFolderException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
