using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// What a destination may know of the job it works for: the job's credentials, temporary
    /// folder and whether the job was asked to close.
    /// </summary>
    public interface IJobContext
    {
        string TempFolder { get; }

        /// <summary>
        /// The product the job runs in.
        /// </summary>
        ProductInfo ProductInfo { get; }

        /// <summary>
        /// Credentials of the job; used where a destination has none of its own (network folders).
        /// </summary>
        UserCredentials UserCredentials { get; }

        /// <summary>
        /// Null while the job runs; the reason once the job was asked to close.
        /// </summary>
        ProcessCloseCode? ProcessCloseCode { get; }

        void Cancel(ProcessCloseCode code);
    }
}
