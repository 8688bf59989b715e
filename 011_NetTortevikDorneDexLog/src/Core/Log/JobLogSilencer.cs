/*
 * Changes a logger's level for one scope: the constructor saves the current level and applies the
 * new one, and Dispose restores the saved level. SilentF and SilentA wrap a call in such a scope,
 * so the level comes back even if the call throws.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.Core.Log
{
    public class JobLogSilencer : IDisposable
    {
        private readonly ILogger _logger;
        private readonly Severity mainLogSeverity;
        
        public JobLogSilencer(ILogger logger, Severity level = Severity.Error)
        {
            _logger = logger;
            mainLogSeverity = _logger.Level;
            logger.Level = level;
        }

        /// <summary>
        /// Nested silencers must be disposed innermost first, or an outer level gets restored too
        /// early.
        /// </summary>
        public void Dispose()
        {
            _logger.Level = mainLogSeverity;
        }

        public static T SilentF<T>(Func<T> func, ILogger logger, Severity severity = Severity.Error)
        {
            using (new JobLogSilencer(logger, severity))
            {
                return func.Invoke();
            }
            
        }

        public static void SilentA(Action action, ILogger logger, Severity severity = Severity.Error)
        {
            using (new JobLogSilencer(logger, severity))
            {
                action.Invoke();
            }
        }
    }
}
