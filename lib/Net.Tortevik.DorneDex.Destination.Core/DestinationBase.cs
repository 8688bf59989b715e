using System;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Base of every destination: builds its connection, file handler and test once, on first use,
    /// and closes the connection when disposed.
    /// </summary>
    public abstract class DestinationBase : IDestination
    {
        /// <summary>
        /// One lock guards the lazy creation of the connection, file handler, test and logger.
        /// </summary>
        private readonly object _syncRoot = new object();
        private IConnection _connection;
        private IFileHandler _fileHandler;
        private ITest _test;
        private IJobDestinationInfo _jobDestinationInfo;
        private IJobContext _jobContext;
        private ILogger _logger;
        private bool _disposed;

        protected DestinationBase(IConfiguration configuration)
        {
            // A null configuration throws at once, so Configuration is never null afterwards.
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public abstract string Name { get; }

        public virtual DestinationFeatureEnum Features => DestinationFeatureEnum.None;

        public IConfiguration Configuration { get; }

        public IConnection Connection
        {
            get
            {
                // Checked again under the lock, so two threads cannot both call
                // DoCreateConnection. If it throws, the field stays null and the next read tries
                // again.
                if (_connection == null)
                {
                    lock (_syncRoot)
                    {
                        if (_connection == null)
                        {
                            _connection = DoCreateConnection();
                        }
                    }
                }
                return _connection;
            }
        }

        public IFileHandler FileHandler
        {
            get
            {
                if (_fileHandler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_fileHandler == null)
                        {
                            _fileHandler = DoCreateFileHandler();
                        }
                    }
                }
                return _fileHandler;
            }
        }

        public ITest Test
        {
            get
            {
                if (_test == null)
                {
                    lock (_syncRoot)
                    {
                        if (_test == null)
                        {
                            _test = DoCreateTest();
                        }
                    }
                }
                return _test;
            }
        }

        protected abstract IConnection DoCreateConnection();

        protected abstract IFileHandler DoCreateFileHandler();

        protected abstract ITest DoCreateTest();

        public IJobDestinationInfo JobDestinationInfo
        {
            get => _jobDestinationInfo;
            set
            {
                if (!ReferenceEquals(_jobDestinationInfo, value))
                {
                    _jobDestinationInfo = value;
                    RaisePropertyChanged(nameof(JobDestinationInfo));
                }
            }
        }

        public IJobContext JobContext
        {
            get => _jobContext;
            set
            {
                if (!ReferenceEquals(_jobContext, value))
                {
                    _jobContext = value;
                    RaisePropertyChanged(nameof(JobContext));
                }
            }
        }

        /// <summary>
        /// The job log the destination reports its steps to; a log of its own until a job sets one.
        /// </summary>
        public ILogger Logger
        {
            get
            {
                // Until a job sets a logger, the first read makes one of its own. After null is
                // assigned, the next read makes a new one.
                if (_logger == null)
                {
                    lock (_syncRoot)
                    {
                        if (_logger == null)
                        {
                            _logger = new Logger();
                        }
                    }
                }
                return _logger;
            }
            set
            {
                // This compares references; only a different instance raises PropertyChanged.
                if (!ReferenceEquals(_logger, value))
                {
                    _logger = value;
                    RaisePropertyChanged(nameof(Logger));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (_disposed)
            {
                return;
            }
            // The flag is set before the connection is closed. If closing throws, Dispose is not
            // retried.
            _disposed = true;
            // The file handler and the test are not disposed here; only the connection is.
            if (disposing)
            {
                // Only a connection that was built is closed; disposing never creates one.
                (_connection as IDisposable)?.Dispose();
            }
        }

        public override string ToString()
        {
            // Uses Configuration.Name, which the constructor keeps from being null.
            return $"{GetType().Name}: \"{Configuration.Name}\"";
        }
    }
}
