/*
 * Gives one ServiceContext four lazily created loggers, each built on its first read and reused
 * after that. Every getter uses double-checked locking over a volatile field, so concurrent first
 * reads construct each logger only once. All four getters lock the same object, so the first
 * creations of different loggers wait on each other.
 */
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging
{
    public class LoggerService
    {
        private readonly ServiceContext _serviceContext;
        /// <summary>
        /// One lock shared by all four getters.
        /// </summary>
        private readonly object SyncRoot = new object();

        public LoggerService(ServiceContext serviceContext)
        {
            _serviceContext = serviceContext;
        }

        /// <summary>
        /// Volatile ensures that a thread reading the field without the lock sees a fully published
        /// reference.
        /// </summary>
        private volatile PrinoraAdvancedLoggerNew _prinoraAdvancedLogger;
        public PrinoraAdvancedLoggerNew PrinoraAdvancedLogger
        {
            get
            {
                if (_prinoraAdvancedLogger == null)
                {
                    lock (SyncRoot)
                    {
                        // The second check stops a thread that waited on the lock from building
                        // another instance after the first thread has set the field.
                        if (_prinoraAdvancedLogger == null)
                        {
                            _prinoraAdvancedLogger = new PrinoraAdvancedLoggerNew(_serviceContext);
                        }
                    }
                }
                return _prinoraAdvancedLogger;
            }
        }

        /// <summary>
        /// Created lazily in the same way as the logger above.
        /// </summary>
        private volatile PrinoraSilentLoggerNew _prinoraSilentLogger;
        public PrinoraSilentLoggerNew PrinoraSilentLogger
        {
            get
            {
                if (_prinoraSilentLogger == null)
                {
                    lock (SyncRoot)
                    {
                        if (_prinoraSilentLogger == null)
                        {
                            _prinoraSilentLogger = new PrinoraSilentLoggerNew(_serviceContext);
                        }
                    }
                }
                return _prinoraSilentLogger;
            }
        }

        /// <summary>
        /// Created lazily in the same way, and under the same lock.
        /// </summary>
        private volatile DorneDexAdvancedLoggerNew _dorneDexAdvancedLogger;
        public DorneDexAdvancedLoggerNew DorneDexAdvancedLogger
        {
            get
            {
                if (_dorneDexAdvancedLogger == null)
                {
                    lock (SyncRoot)
                    {
                        if (_dorneDexAdvancedLogger == null)
                        {
                            _dorneDexAdvancedLogger = new DorneDexAdvancedLoggerNew(_serviceContext);
                        }
                    }
                }
                return _dorneDexAdvancedLogger;
            }
        }

        /// <summary>
        /// Created lazily in the same way, and under the same lock.
        /// </summary>
        private volatile DorneDexSilentLoggerNew _dorneDexSilentLogger;
        public DorneDexSilentLoggerNew DorneDexSilentLogger
        {
            get
            {
                if (_dorneDexSilentLogger == null)
                {
                    lock (SyncRoot)
                    {
                        if (_dorneDexSilentLogger == null)
                        {
                            _dorneDexSilentLogger = new DorneDexSilentLoggerNew(_serviceContext);
                        }
                    }
                }
                return _dorneDexSilentLogger;
            }
        }
    }
}
