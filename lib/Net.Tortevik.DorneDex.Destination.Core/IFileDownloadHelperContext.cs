using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// What FileDownloadHelper gives a destination's download code: range copies into the local
    /// file, each with its own cancellation, and the check of the finished file.
    /// </summary>
    public interface IFileDownloadHelperContext
    {
        CancellationToken CancellationToken { get; }

        /// <summary>
        /// Copies up to <paramref name="count"/> bytes of <paramref name="stream"/> into the local
        /// file at <paramref name="position"/>; stops when either token is cancelled.
        /// </summary>
        Task<CopyResults> CopyAsync(Stream stream, long count, long position, CancellationToken cancellationToken);

        void VerifyHash(string hashName, string hash, long? partSize = null);
    }
}
