using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// The first form of the parallel range download, kept for the destinations' older download
    /// paths: the work is done by FileDownloadHelper2, whose context this one wraps.
    /// </summary>
    public class FileDownloadHelper : IDisposable
    {
        private readonly FileDownloadHelper2 _helper;

        public FileDownloadHelper(IDestination destination, FileDownloadHandler handler)
        {
            _helper = new FileDownloadHelper2(destination, handler);
        }

        /// <summary>
        /// The retry, delay and range rules live in FileDownloadHelper2; these forward so both
        /// forms give the same answers.
        /// </summary>
        public static bool IsCanRetry(HttpStatusCode statusCode) => FileDownloadHelper2.IsCanRetry(statusCode);

        public static TimeSpan GetDelayByAttemptNumber(int attemptNumber) => FileDownloadHelper2.GetDelayByAttemptNumber(attemptNumber);

        public static IEnumerable<FileDownloadHelper2.ContentRange> GetContentRanges(long totalSize, int maxFragmentsCount, long minFragmentSize)
            => FileDownloadHelper2.GetContentRanges(totalSize, maxFragmentsCount, minFragmentSize);

        public void Execute(Action<IFileDownloadHelperContext> action)
        {
            // Each context FileDownloadHelper2 hands out is wrapped anew, so the action sees only
            // the older interface.
            _helper.Execute(context => action(new Context(context)));
        }

        public void Dispose()
        {
        }

        private sealed class Context : IFileDownloadHelperContext
        {
            private readonly IFileDownloadHelperContext2 _context;

            public Context(IFileDownloadHelperContext2 context)
            {
                _context = context;
            }

            public CancellationToken CancellationToken => _context.CancellationToken;

            public Task<CopyResults> CopyAsync(Stream stream, long count, long position, CancellationToken cancellationToken)
            {
                // The read stops on the caller's token as well as on the download's own.
                return _context.CopyAsync(
                    (buffer, offset, length, token) =>
                    {
                        // A linked source per read lets either token cancel it; it is disposed
                        // when the read ends, whether the read completes, fails or is cancelled.
                        var linked = CancellationTokenSource.CreateLinkedTokenSource(token, cancellationToken);
                        // ContinueWith returns the read task itself, so Unwrap passes on its byte
                        // count or its exception unchanged.
                        return stream.ReadAsync(buffer, offset, length, linked.Token)
                            .ContinueWith(t => { linked.Dispose(); return t; }, TaskScheduler.Default).Unwrap();
                    },
                    count, position);
            }

            public void VerifyHash(string hashName, string hash, long? partSize = null)
            {
                _context.VerifyHash(hashName, hash, partSize);
            }
        }
    }
}
