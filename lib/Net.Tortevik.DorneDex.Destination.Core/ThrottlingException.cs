using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Defs.Messages;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// The destination asked to slow down: the call may be retried after Timeout.
    /// </summary>
    [Serializable]
    public class ThrottlingException : DestinationException
    {
        public ThrottlingException(ExceptionInfo exceptionInfo, string message, TimeSpan timeout, Exception innerException = null)
            : base(exceptionInfo, message, innerException, true)
        {
            Timeout = timeout;
        }

        protected ThrottlingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read under the same key GetObjectData writes; renaming one side breaks
            // deserializing.
            Timeout = (TimeSpan)info.GetValue(nameof(Timeout), typeof(TimeSpan));
        }

        public TimeSpan Timeout { get; }

        /// <summary>
        /// Base data first, then Timeout, which the serialization constructor reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Timeout), Timeout);
        }
    }
}
