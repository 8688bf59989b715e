using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Whether uploaded files are checked against the local ones, and how a mismatch counts.
    /// </summary>
    public interface IVerificationAction
    {
        bool VerifyFile { get; }

        /// <summary>
        /// Error fails the upload; a lower severity only logs the mismatch.
        /// </summary>
        Severity Severity { get; }

        /// <summary>
        /// Whether a mismatch fails the upload (Severity is Error).
        /// </summary>
        bool ErrorOnFileValidation { get; }
    }
}
