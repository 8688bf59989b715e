/*
 * Receives client trace records and forwards only failure-audit, error and warning entries, with
 * their message and stack trace, to the silent application-error log through the ServiceContext.
 */
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog;
using System;
using System.ServiceModel;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService
{
    /// <summary>
    /// One shared instance may run calls concurrently, and the context is its only state.
    /// </summary>
    [ServiceBehavior(InstanceContextMode =
        InstanceContextMode.Single, ConcurrencyMode= ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class LocalClientTraceService : global::Net.Tortevik.DorneDex.Log.Trace.IClientTrace
    {
        public LocalClientTraceService(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext;
        }

        public ServiceContext ServiceContext { get; }

        public void Trace(global::Net.Tortevik.DorneDex.Log.Trace.WindowsEventLogRecord logRecord)
        {
            // Any other entry type is dropped without being logged, and a null record throws here.
            if (logRecord.LogEntryType == WinEventLogEntryType.FailureAudit ||
                logRecord.LogEntryType == WinEventLogEntryType.Error ||
                logRecord.LogEntryType == WinEventLogEntryType.Warning)
            {
                SilentLogHandler.TraceAppError(ServiceContext, logRecord.Message, logRecord.StackTrace);
            }
        }

        public DataMessageRef SendMessage(DataMessage message)
        {
            return null;
        }

        public DataMessage GetMessage(DataMessageRef messageRef)
        {
            return null;
        }

        public MessageCancelResult CancelMessage(DataMessageRef messageRef, bool cancelProcess)
        {
            return null;
        }

        public void SetRequestParameters(RequestParameters requestParameters)
        {
        }
    }
}
