/*
 * Collects the checks that decide whether an update may run now, with the settings used and any
 * error from making the checks.
 */
using System;

namespace Tortevik.Net.DorneDex.Service.Context.Update
{
    internal struct CheckCanUpdateResult
    {
        public bool IsAnyJobRunning { get; set; }
        public bool IsAgentUiConfigRunning { get; set; }
        public bool IsInIntensiveMode { get; set; }
        public bool IsNearJobScheduled { get; set; }
        public UpdateSettings UpdateSettings { get; set; }

        public bool IsSuccess { get; set; }
        public Exception Error { get; set; }

        /// <summary>
        /// True only when all four blocking flags are false; IsSuccess, Error and UpdateSettings do
        /// not affect it, so a failed check with all flags false still reports true.
        /// </summary>
        public bool CanBeUpdated => !IsAnyJobRunning && !IsNearJobScheduled && !IsAgentUiConfigRunning && !IsInIntensiveMode;

        /// <summary>
        /// One line for logging, with every flag, the settings, the error and the derived
        /// CanBeUpdated.
        /// </summary>
        public override string ToString() =>
                $"{nameof( IsAnyJobRunning )}: \"{IsAnyJobRunning}\"; " +
                $"{nameof( IsAgentUiConfigRunning )}: \"{IsAgentUiConfigRunning}\"; " +
                $"{nameof( IsInIntensiveMode )}: \"{IsInIntensiveMode}\"; " +
                $"{nameof( IsNearJobScheduled )}: \"{IsNearJobScheduled}\"; " +
                $"{nameof( UpdateSettings )}: \"{UpdateSettings}\"; " +
                $"{nameof( IsSuccess )}: \"{IsSuccess}\"; " +
                $"{nameof( Error )}: \"{Error}\"; " +
                $"{nameof( CanBeUpdated )}: \"{CanBeUpdated}\"";
    }
}
