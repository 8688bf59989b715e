namespace Tortevik.Net.DorneDex.Service.Context
{
    /// <summary>
    /// Outcome of killing a process. ProcessChangedOrExited can also mean the process is gone
    /// without being killed.
    /// </summary>
    internal enum KillAfterStableResult
    {
        /// <summary>
        ///   The process was not running since beginning. The settings might be not aplied.
        /// </summary>
        ProcessNotRunningInitially,

        /// <summary>
        /// The process was changed or exited while it may be waiting for termination.
        /// </summary>
        ProcessChangedOrExited,

        /// <summary>
        /// The process was killed.
        /// </summary>
        Killed,

        /// <summary>
        /// The process is still alive and could not be killed.
        /// </summary>
        FailedToKill,
    }
}
