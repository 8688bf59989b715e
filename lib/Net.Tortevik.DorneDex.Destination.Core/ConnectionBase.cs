using System;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Base of a destination connection: keeps the open state and leaves the real work to
    /// DoOpenConnection and DoCloseConnection.
    /// </summary>
    public abstract class ConnectionBase : IConnection
    {
        private readonly object _syncRoot = new object();
        private bool _lastDeleteMode;
        private bool _lastIsEmergency;

        protected ConnectionBase(IDestination destination)
        {
            Destination = destination;
        }

        public IDestination Destination { get; }

        public bool IsConnected { get; private set; }

        public virtual bool IsLongConnectionSupported => false;

        public virtual bool IsWithAttempts => true;

        /// <summary>
        /// Whether the last Open was an emergency one.
        /// </summary>
        public bool IsEmergency => _lastIsEmergency;

        /// <summary>
        /// Whether the last Open was in delete mode.
        /// </summary>
        public bool IsDeleteMode => _lastDeleteMode;

        /// <param name="tryCreateFolderIfNotExists">Open passes the default: the current folder is set,
        /// created when missing (a run uploads into it at once, whatever the mode).</param>
        protected abstract void DoOpenConnection(bool tryCreateFolderIfNotExists = true);

        /// <param name="dispose">True when the connection is closed for good.</param>
        protected abstract void DoCloseConnection(bool dispose);

        public void Open(bool deleteMode = false, bool isEmergency = false)
        {
            lock (_syncRoot)
            {
                Log.Debug("{0}. Begin. DeleteMode: \"{1}\"; IsEmergency: \"{2}\"; IsConnected: \"{3}\".", nameof(Open), deleteMode, isEmergency, IsConnected);
                _lastDeleteMode = deleteMode;
                _lastIsEmergency = isEmergency;
                if (!IsConnected)
                {
                    DoOpenConnection();
                    IsConnected = true;
                }
                Log.Debug("{0}. Return.", nameof(Open));
            }
        }

        public void Close()
        {
            lock (_syncRoot)
            {
                Log.Debug("{0}. Begin. IsConnected: \"{1}\".", nameof(Close), IsConnected);
                if (IsConnected)
                {
                    // The state is cleared first, so a failed close is not tried again by Dispose.
                    IsConnected = false;
                    DoCloseConnection(false);
                }
                Log.Debug("{0}. Return.", nameof(Close));
            }
        }

        public void Reopen()
        {
            lock (_syncRoot)
            {
                Close();
                Open(_lastDeleteMode, _lastIsEmergency);
            }
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                if (IsConnected)
                {
                    IsConnected = false;
                    DoCloseConnection(true);
                }
            }
            GC.SuppressFinalize(this);
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
