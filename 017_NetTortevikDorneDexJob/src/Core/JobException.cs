/*
 * Job error with a CanContinue flag that tells handlers whether the job may go on after it.
 * Constructors without the flag mark the error as recoverable.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobException : Exception
    {
        public JobException(string message) : base(message)
        {
            this.CanContinue = true;
        }

        public JobException(string message, bool canContinue) : base(message)
        {
            this.CanContinue = canContinue;
        }

        public JobException(string message, Exception innerException) : base(message, innerException)
        {
            this.CanContinue = true;
        }

        public JobException(string message, bool canContinue, Exception innerException)
            : base(message, innerException)
        {
            this.CanContinue = canContinue;
        }

        /// <summary>
        /// Set only by the constructors. It is false only when a caller passes false.
        /// </summary>
        public bool CanContinue { get; }
    }
}
