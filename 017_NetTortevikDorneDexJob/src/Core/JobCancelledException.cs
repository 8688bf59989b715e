/*
 * Signals that a job was cancelled and carries the close code that says why; because it derives
 * from OperationCanceledException, handlers for ordinary cancellation also catch it. Cause turns
 * the close code into a localized message.
 */
using System;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobCancelledException : OperationCanceledException
    {
        /// <summary>
        /// Uses the base class default message; only the close code is stored.
        /// </summary>
        public JobCancelledException(ProcessCloseCode code)
        {
            ProcessCloseCode = code;
        }

        public JobCancelledException(string message, ProcessCloseCode code)
            : base(message)
        {
            ProcessCloseCode = code;
        }
        public ProcessCloseCode ProcessCloseCode { get; private set; }

        
        /// <summary>
        /// Returns localized text for a manual cancel, a software update or a service stop; any
        /// other close code yields an empty string, so the cause text may be empty.
        /// </summary>
        public string Cause
        {
            get
            {
                switch (ProcessCloseCode)
                {
                    case ProcessCloseCode.ProcessCancel:
                        return Client.Resources.Data.Strings.Job_ProcessCancelledManually;
                    case ProcessCloseCode.SoftwareUpdate:
                        return Client.Resources.Data.Strings.Job_ProcessCancelledToSoftwareUpdate;
                    case ProcessCloseCode.ServiceStop:
                        return Client.Resources.Data.Strings.Job_ProcessCancelledDueServiceStopped;
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
