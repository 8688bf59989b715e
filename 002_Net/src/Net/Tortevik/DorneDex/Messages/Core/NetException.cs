/*
 * Exception type that NetActions lets through unchanged and that excf callbacks must return; every
 * constructor forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Core
{
    [Serializable]
    public class NetException : Exception
    {
        public NetException()
        {
        }

        public NetException(string message) : base(message)
        {
        }

        public NetException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that goes with the Serializable attribute.
        /// </summary>
        public NetException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
