/*
 * Defines a serializable exception that adds no members of its own; its four constructors pass a
 * message, an inner exception or serialization data straight to Exception.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Destination.Annotations;

namespace Net.Tortevik.DorneDex.Job.Compression
{
    [Serializable]
    public class ArchiverException : Exception
    {
        public ArchiverException()
        {
        }

        public ArchiverException(string message) : base(message)
        {
        }

        public ArchiverException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ArchiverException([NotNull] SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
