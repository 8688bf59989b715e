using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// The link to a destination. Opening it also sets the file handler's current folder.
    /// </summary>
    public interface IConnection : IDisposable
    {
        IDestination Destination { get; }

        bool IsConnected { get; }

        /// <summary>
        /// Whether the connection may be kept open for a whole job.
        /// </summary>
        bool IsLongConnectionSupported { get; }

        /// <summary>
        /// Whether file operations on this connection are retried after a failure.
        /// </summary>
        bool IsWithAttempts { get; }

        /// <summary>
        /// Opens the connection unless it is open, and sets the file handler's current folder to the
        /// job's folder, created when missing (the run's upload opens in delete mode too).
        /// </summary>
        void Open(bool deleteMode = false, bool isEmergency = false);

        void Close();

        /// <summary>
        /// Closes and opens again with the flags of the last Open.
        /// </summary>
        void Reopen();
    }
}
