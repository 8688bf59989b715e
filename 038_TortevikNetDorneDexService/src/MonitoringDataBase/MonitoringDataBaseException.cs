/*
 * Exception type for monitoring database failures that keeps the original exception as the inner
 * cause.
 */
namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase {
    using System;


    public class MonitoringDataBaseException : Exception {

        public MonitoringDataBaseException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
