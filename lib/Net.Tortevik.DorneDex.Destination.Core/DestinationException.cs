using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Defs.Messages;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// A failed destination operation, with the message code that identifies it (Info) and
    /// whether trying the operation again may succeed (DestinationExt retries only then).
    /// </summary>
    [Serializable]
    public class DestinationException : DorneDexException
    {
        /// <summary>An error that no message code identifies (e.g. a setting the user got wrong).</summary>
        public DestinationException(string message)
            : this(ExceptionInfo.GetEmpty(), message, null, false)
        {
        }

        public DestinationException(ExceptionInfo exceptionInfo, string message)
            : this(exceptionInfo, message, null, false)
        {
        }

        public DestinationException(ExceptionInfo exceptionInfo, string message, bool canRetry)
            : this(exceptionInfo, message, null, canRetry)
        {
        }

        public DestinationException(ExceptionInfo exceptionInfo, string message, Exception innerException)
            : this(exceptionInfo, message, innerException, false)
        {
        }

        public DestinationException(ExceptionInfo exceptionInfo, string message, Exception innerException, bool canRetry)
            : base(exceptionInfo, message, innerException)
        {
            CanRetry = canRetry;
        }

        /// <param name="canContinue">True when the job may go on without what failed (e.g. a
        /// bucket without transfer acceleration is used without it).</param>
        public DestinationException(ExceptionInfo exceptionInfo, string message, bool canRetry = false, bool canContinue = false)
            : this(exceptionInfo, message, null, canRetry)
        {
            CanContinue = canContinue;
        }

        protected DestinationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            CanRetry = info.GetBoolean(nameof(CanRetry));
            CanContinue = info.GetBoolean(nameof(CanContinue));
        }

        public bool CanRetry { get; }

        public bool CanContinue { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(CanRetry), CanRetry);
            info.AddValue(nameof(CanContinue), CanContinue);
        }
    }
}
