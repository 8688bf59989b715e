using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// What FileDownloadHelper2 gives a destination's download code: parallel range writes into
    /// the local file, cancellation, and the check of the finished file against a remote hash.
    /// </summary>
    public interface IFileDownloadHelperContext2
    {
        CancellationToken CancellationToken { get; }

        bool IsCancellationRequested { get; }

        void Cancel();

        void ThrowIfCancellationRequested();

        Task WriteAsync(long position, byte[] buffer, int bufferOffset, int count);

        Task<CopyResults> CopyAsync(Stream stream, long count, long position, int? internalBufferSize = null);

        Task<CopyResults> CopyAsync(Func<byte[], int, int, CancellationToken, Task<int>> readAsync, long count, long position, int? internalBufferSize = null);

        void VerifyHash(string hashName, string hash, long? partSize = null);

        void VerifyHash(string hashName, byte[] hash, long? partSize = null);
    }
}
