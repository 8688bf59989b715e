/*
 * Downloads data into the local file owned by a FileDownloadToFolderHandler and can then check
 * that file against an expected checksum. Execute passes a HelperContext to the caller's action,
 * and CopyAsync moves data from a reader into positioned writes on the file stream. Each write
 * adds its byte count to a shared total. That total is reported to the handler through WriteChunk
 * with an empty chunk, and a background loop repeats the report every five seconds. Writes and
 * hash reads share one semaphore so that moving the stream position and using it cannot
 * interleave. VerifyHash rereads the whole file, so it belongs after all writes, and static
 * helpers split a size into byte ranges and pick retry delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Tools.Security;
using System.Net;
using System.Text.RegularExpressions;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class FileDownloadHelper2 {
        /// <summary>
        /// Size of the read buffer used when hashing the file: 1 MiB.
        /// </summary>
        private const int HashBufferSize = 1048576; // 1M
        /// <summary>
        /// Default copy buffer of 256 KiB, used when no size is given; CopyAsync raises any size
        /// below 32 KiB to 32 KiB.
        /// </summary>
        private const int DefaultInternalBufferSize = 262144; // 256K
        private readonly IDestination _destination;
        private readonly FileDownloadHandler _handler;
        /// <summary>
        /// Matches an S3 multipart checksum: 32 hex digits, a dash and a part count of 1 to 99.
        /// VerifyHash treats it as multipart only when the count is above 1.
        /// </summary>
        private static readonly Regex S3CheckSummLargeRegEx = new Regex("^(?'hash'[0-9a-f]{32})\\-(?'pcnt'[1-9][0-9]?)$", RegexOptions.IgnoreCase );

        private static readonly Random _random = new Random();

        public FileDownloadHelper2(IDestination destination, FileDownloadHandler handler)
        {
            _destination = destination;
            // The handler is required, but destination may be null because notifyProgress reads it
            // only through null-conditional access.
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }


        /// <summary>
        /// Only 401 and 403 count as final, so every other status, including 404 and server errors,
        /// allows a retry.
        /// </summary>
        public static bool IsCanRetry(HttpStatusCode statusCode)
        {
            if ((statusCode == HttpStatusCode.Unauthorized) || (statusCode == HttpStatusCode.Forbidden))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Waits two seconds per attempt plus 1 to 999 ms of random jitter. For example, attempt 3
        /// gives 6.001 to 6.999 s. Zero or negative attempt numbers give only the jitter.
        /// </summary>
        public static TimeSpan GetDelayByAttemptNumber(int attemptNumber)
        {
            return TimeSpan.FromSeconds(Math.Max(0, attemptNumber * 2)) + TimeSpan.FromMilliseconds(_random.Next(1, 1000));
        }

        /// <summary>
        /// Lazily yields contiguous inclusive ranges that cover bytes 0 to totalSize-1. A size of
        /// zero or less yields nothing, even before maxFragmentsCount is checked.
        /// </summary>
        public static IEnumerable<ContentRange> GetContentRanges(long totalSize, int maxFragmentsCount, long minFragmentSize)
        {
            if (totalSize <= 0)
                yield break;
            if (maxFragmentsCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxFragmentsCount));
            // The +1 keeps the count at or below maxFragmentsCount, and a larger minFragmentSize
            // gives fewer ranges. For example, total 10, max 3, min 0 gives size 4 and ranges 0-3,
            // 4-7, 8-9. Total 9, max 3 also gives 0-3, 4-7, 8-8.
            var fragmentSize = Math.Min(totalSize, Math.Max(Math.Max(minFragmentSize, 0L), totalSize / maxFragmentsCount + 1));
            for (long from = 0; from < totalSize;)
            {
                // Clips the last range so it ends at totalSize-1.
                var to = Math.Min(totalSize, from + fragmentSize) - 1;
                yield return new ContentRange(from, to);
                from = to + 1;
            }
        }

        /// <summary>
        /// Inclusive byte range. The constructor rejects a negative start and an end before the
        /// start, so Size is always at least 1.
        /// </summary>
        public struct ContentRange
        {
            public readonly long From;
            public readonly long To;
            public ContentRange(long from, long to)
            {
                if (from < 0) throw new ArgumentOutOfRangeException(nameof(from));
                if (to < from) throw new ArgumentOutOfRangeException(nameof(to));
                From = from;
                To = to;
            }

            public long Size
            {
                get { return To - From + 1; }
            }
        }


        /// <summary>
        /// Object the caller's action receives. It writes into the handler's stream and hashes it,
        /// and it owns only the semaphore, which Dispose releases; the stream stays with the
        /// handler.
        /// </summary>
        private class HelperContext : IFileDownloadHelperContext2, IDisposable
        {
            private readonly SemaphoreSlim _semaphore;
            private readonly Action<int> _onWrite;
            private readonly Stream _stream;
            private readonly CancellationTokenSource _cancellationTokenSource;

            public HelperContext(Stream stream, Action<int> onWrite, CancellationTokenSource cancellationTokenSource)
            {
                _semaphore = new SemaphoreSlim(1, 1);
                _stream = stream;
                _onWrite = onWrite;
                _cancellationTokenSource = cancellationTokenSource;
            }


            /// <summary>
            /// Falls back to CancellationToken.None when no source was given; Execute always passes
            /// one.
            /// </summary>
            public CancellationToken CancellationToken => _cancellationTokenSource?.Token ?? CancellationToken.None;

            public bool IsCancellationRequested => CancellationToken.IsCancellationRequested;

            public void Cancel()
            {
                _cancellationTokenSource?.Cancel();
            }

            public void ThrowIfCancellationRequested()
            {
                CancellationToken.ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Setting Position and writing must happen as one step on the shared stream, so both
            /// run under the semaphore. _onWrite runs after a successful write, and also when count
            /// is zero, so progress is reported even then. It does not run if the write throws.
            /// </summary>
            public async Task WriteAsync(long position, byte[] buffer, int bufferOffset, int count)
            {
                var log = Log;
                log?.Trace($"{nameof(WriteAsync)}. Begin. Position: \"{position}\"; BufferOffset: \"{bufferOffset}\"; Count: \"{count}\".");
                if (count > 0)
                {
                    await _semaphore.WaitAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
                    log?.Trace($"{nameof(WriteAsync)}. Writing data...");
                    try
                    {
                        _stream.Position = position;
                        await _stream.WriteAsync(buffer, bufferOffset, count, _cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                    finally
                    {
                        _semaphore.Release();
                    }
                }
                _onWrite?.Invoke(count);
                log?.Trace($"{nameof(WriteAsync)}. Return.");
            }

            /// <summary>
            /// Uses the stream's own ReadAsync as the reader.
            /// </summary>
            public Task<CopyResults> CopyAsync(Stream stream, long count, long position, int? internalBufferSize = null)
            {
                return CopyAsync(stream.ReadAsync, count, position, internalBufferSize);
            }

            /// <summary>
            /// Runs on the thread pool and copies up to count bytes. Reads collect in the buffer
            /// until at least bufferSize bytes are held, then go out as one write at position plus
            /// the bytes already copied. The result carries the bytes written and the first
            /// exception, and it does not throw.
            /// </summary>
            public Task<CopyResults> CopyAsync(Func<byte[], int, int, CancellationToken, Task<int>> readAsync, long count, long position, int? internalBufferSize = null)
            {
                return Task.Run(async () =>
                {
                    var log = Log;
                    Exception exception = null;
                    long totalCopyed = 0;
                    var bufferSize = Math.Max(32 * 1024, internalBufferSize ?? DefaultInternalBufferSize);
                    // When more than one buffer's worth is expected, the array gets 32 KiB of
                    // headroom past the flush threshold. With the defaults that is 256K + 32K =
                    // 288K.
                    var bufferSizeEx = (count > bufferSize) ? (bufferSize + 32 * 1024) : bufferSize;
                    log?.Trace($"{nameof(CopyAsync)}. Begin. Count: \"{count}\"; Position: \"{position}\"; BufferSize: \"{bufferSize}\"; BufferSizeEx: \"{bufferSizeEx}\".");
                    var buffer = new byte[bufferSizeEx];
                    var bytesInBuffer = 0;
                    int bytesReaded;
                    do
                    {
                        bytesReaded = 0;
                        try
                        {
                            // Asks for the room left in the array, capped by what is still owed.
                            // For example, count 100 KB with 256K buffers asks for 100 KB. Once
                            // everything is read this is 0, readAsync is skipped, and the zero
                            // result ends the loop.
                            var bytesToRead = Math.Min(count - totalCopyed, bufferSizeEx) - bytesInBuffer;
                            if (bytesToRead < 0 || bytesToRead > int.MaxValue)
                                bytesToRead = 0;
                            log?.Trace($"{nameof(CopyAsync)}. BytesToRead: \"{bytesToRead}\".");

                            bytesReaded = ((bytesToRead == 0) ? 0 : await readAsync(buffer, bytesInBuffer, (int)bytesToRead, CancellationToken).ConfigureAwait(false));
                        }
                        catch (Exception ex)
                        {
                            // A failed read ends the loop, but the finally block still writes out
                            // whatever is already buffered.
                            bytesReaded = 0;
                            exception = ex;
                        }
                        finally
                        {
                            bytesInBuffer += bytesReaded;
                            log?.Trace($"{nameof(CopyAsync)}. BytesReaded: \"{bytesReaded}\"; BytesInBuffer: \"{bytesInBuffer}\".");
                            // Writes when the source is exhausted with data pending, or when the
                            // buffer has reached the threshold.
                            if ((bytesReaded == 0 && bytesInBuffer > 0) || bytesInBuffer >= bufferSize)
                            {
                                try
                                {
                                    await WriteAsync(position + totalCopyed, buffer, 0, bytesInBuffer).ConfigureAwait(false);
                                    // The total advances only after a successful write, so it
                                    // counts bytes actually written to the stream.
                                    totalCopyed += bytesInBuffer;
                                    bytesInBuffer = 0;
                                }
                                catch (Exception ex)
                                {
                                    // Keeps the first error, so a read failure takes precedence
                                    // over a later write failure.
                                    if (exception == null) exception = ex;
                                }
                            }
                        }
                    } while (bytesReaded > 0 && exception == null);
                    log?.Trace($"{nameof(CopyAsync)}. Return. TotalCopyed: \"{totalCopyed}\"; Exception: \"{exception}\".");
                    return new CopyResults(totalCopyed, exception);
                });
            }

            /// <summary>
            /// Hashes the whole stream from offset 0 under the semaphore, then restores the
            /// previous position. It returns lowercase hex.
            /// </summary>
            private async Task<string> GetHashAsync(HashAlgorithm hashAlgorithm)
            {
                await _semaphore.WaitAsync(CancellationToken).ConfigureAwait(false);
                try
                {
                    
                    var position = _stream.Position;
                    _stream.Position = 0;
                    try
                    {
                        var buffer = new byte[HashBufferSize];
                        var dataSize = _stream.Length;
                        // Relies on each ReadAsync advancing Position toward Length.
                        while (_stream.Position < dataSize)
                        {
                            var bytesReaded = await _stream.ReadAsync(buffer, 0, HashBufferSize, CancellationToken).ConfigureAwait(false);
                            hashAlgorithm.TransformBlock(buffer, 0, bytesReaded, null, 0);
                        }
                        // An empty final block completes the hash so that Hash can be read.
                        hashAlgorithm.TransformFinalBlock(buffer, 0, 0);

                        return string.Join("", hashAlgorithm.Hash.Select(p => p.ToString("x2")));
                    }
                    finally
                    {
                        _stream.Position = position;
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }

            /// <summary>
            /// Computes the Dropbox-style content hash. Each 4 MiB block (4194304 bytes) gets its
            /// own SHA-256, the 32-byte digests are joined, and the result is the SHA-256 of that
            /// join, in lowercase hex.
            /// </summary>
            private async Task<string> GetDropboxHashAsync()
            {
                await _semaphore.WaitAsync(CancellationToken).ConfigureAwait(false);
                try
                {
                    var position = _stream.Position;
                    _stream.Position = 0;
                    try
                    {
                        var buffer = new byte[HashBufferSize];
                        var dataSize = _stream.Length;
                        var hash = new byte[0];

                        while (_stream.Position < dataSize)
                        {
                            var endOfBlock = Math.Min(_stream.Position + 4194304, dataSize);

                            using (var hashAlgorithm = HashAlgorithm.Create("SHA-256"))
                            {
                                while (_stream.Position < endOfBlock)
                                {
                                    // Each read is bounded by the file end and the buffer size.
                                    // The inner loop stops once Position reaches the block end.
                                    var toRead = (int)Math.Min(HashBufferSize, dataSize - _stream.Position);
                                    var bytesReaded = await _stream.ReadAsync(buffer, 0, toRead, CancellationToken).ConfigureAwait(false);
                                    hashAlgorithm.TransformBlock(buffer, 0, bytesReaded, null, 0);
                                }
                                hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
                                hash = hash.Concat(hashAlgorithm.Hash).ToArray();
                            }

                        }
                        // For an empty file the join is empty, so the result is the SHA-256 of
                        // zero bytes.
                        using (var hashAlgorithm = HashAlgorithm.Create("SHA-256"))
                        {
                            hash = hashAlgorithm.ComputeHash(hash, 0, hash.Length);
                        }

                        return string.Join("", hash.Select(p => p.ToString("x2")));
                    }
                    finally
                    {
                        _stream.Position = position;
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }


            /// <summary>
            /// Computes the S3 multipart form. Each partSize slice gets its own CustomMD5 digest,
            /// the digests are joined, and that join is hashed again. The caller strips the "-N"
            /// suffix from the expected value before comparing.
            /// </summary>
            private async Task<string> GetS3HashAsync(long partSize)
            {
                await _semaphore.WaitAsync(CancellationToken).ConfigureAwait(false);
                try
                {
                    var position = _stream.Position;
                    _stream.Position = 0;
                    try
                    {
                        var buffer = new byte[HashBufferSize];
                        var dataSize = _stream.Length;
                        var hash = new byte[0];

                        while (_stream.Position < dataSize)
                        {
                            var endOfBlock = Math.Min(_stream.Position + partSize, dataSize);

                            using (var hashAlgorithm = CustomMD5.Create())
                            {
                                while (_stream.Position < endOfBlock)
                                {
                                    var toRead = (int)Math.Min(HashBufferSize, dataSize - _stream.Position);
                                    var bytesReaded = await _stream.ReadAsync(buffer, 0, toRead, CancellationToken).ConfigureAwait(false);
                                    hashAlgorithm.TransformBlock(buffer, 0, bytesReaded, null, 0);
                                }
                                hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
                                hash = hash.Concat(hashAlgorithm.Hash).ToArray();
                            }

                        }
                        using (var hashAlgorithm = CustomMD5.Create())
                        {
                            hash = hashAlgorithm.ComputeHash(hash, 0, hash.Length);
                        }

                        return string.Join("", hash.Select(p => p.ToString("x2")));
                    }
                    finally
                    {
                        _stream.Position = position;
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }


            /// <summary>
            /// A null or blank expected hash skips the check. "Dropbox" and "S3" match
            /// case-sensitively, "MD5" in any case, and any other name goes to
            /// HashAlgorithm.Create. The call blocks on the async hashing, and a mismatch throws.
            /// </summary>
            public void VerifyHash(string hashName, string hash, long? partSize = null)
            {
                if (!string.IsNullOrWhiteSpace(hash))
                {
                    string dataHash;
                    if (string.Equals("Dropbox", hashName))
                    {
                        dataHash = GetDropboxHashAsync().GetAwaiter().GetResult();
                    }
                    else if (string.Equals("S3", hashName))
                    {
                        var match = S3CheckSummLargeRegEx.Match(hash);
                        int cnt;
                        // Only a multipart S3 value with more than one part takes this path; any
                        // other S3 value is compared against a plain CustomMD5 of the whole file.
                        if (match.Success && int.TryParse(match.Groups["pcnt"].Value, out cnt) && cnt > 1)
                        {
                            if (!partSize.HasValue)
                                throw new ArgumentNullException(nameof(partSize));
                            // The parts must cover the file. For example, "…-3" with an 8 MiB
                            // partSize allows at most 24 MiB.
                            if ((cnt * partSize.Value) < _stream.Length)
                                throw new ArgumentOutOfRangeException(nameof(partSize));
                            hash = match.Groups["hash"].Value;
                            dataHash = GetS3HashAsync(partSize.Value).GetAwaiter().GetResult();
                        }
                        else
                        {
                            using (var hashAlgorithm = CustomMD5.Create())
                            {
                                dataHash = GetHashAsync(hashAlgorithm).GetAwaiter().GetResult();
                            }
                        }
                    }
                    else if (string.Equals(hashName, "MD5", StringComparison.InvariantCultureIgnoreCase))
                    {
                        using (var hashAlgorithm = CustomMD5.Create())
                        {
                            dataHash = GetHashAsync(hashAlgorithm).GetAwaiter().GetResult();
                        }
                    }
                    else
                    {
                        using (var hashAlgorithm = HashAlgorithm.Create(hashName))
                        {
                            dataHash = GetHashAsync(hashAlgorithm).GetAwaiter().GetResult();
                        }
                    }
                    // Compares ignoring case, so uppercase hex in the expected value still
                    // matches.
                    if (!string.Equals(hash, dataHash, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new Exception($"Checksum {hashName} does not match.");
                    }
                }
            }

            /// <summary>
            /// Converts the bytes to lowercase hex and reuses the string overload.
            /// </summary>
            public void VerifyHash(string hashName, byte[] hash, long? partSize = null)
            {
                var hsh = string.Join(string.Empty, hash.Select(p => p.ToString("x2")));
                VerifyHash(hashName, hsh, partSize);
            }

            public void Dispose()
            {
                _semaphore.Dispose();
            }

            /// <summary>
            /// Always null, so every log?.Trace call in this class does nothing.
            /// </summary>
            protected NLog.Logger Log => null;
        }

        /// <summary>
        /// Needs a FileDownloadToFolderHandler to reach its stream, otherwise it throws. The action
        /// runs synchronously. When it returns or throws, the token is cancelled, the notifier is
        /// awaited, and any error saved by notifyProgress is rethrown.
        /// </summary>
        public void Execute(Action<IFileDownloadHelperContext2> action)
        {

            var f = _handler as FileDownloadToFolderHandler ?? throw new Exception("FileDownloadToFolderHandler handler class exceptd");

            var log = Log;
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                Exception progressException = null;
                long transferred = 0;


                // Uses Interlocked because copies may run in parallel and all add to the same
                // total.
                void onWrite(int _count)
                {
                    log?.Trace($"{nameof(Execute)}. {nameof(onWrite)}. Begin.");
                    var _transferred = Interlocked.Add(ref transferred, _count);
                    notifyProgress(_transferred);
                    log?.Trace($"{nameof(Execute)}. {nameof(onWrite)}. Return.");
                };

                // Reports the current total every 5 seconds, even when nothing is being written,
                // until the token is cancelled. The Delay's cancellation exception and any other
                // exception are swallowed.
                async Task notifyTask()
                {
                    while (!cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        try
                        {
                            await Task.Delay(5_000, cancellationTokenSource.Token).ConfigureAwait(false);
                            notifyProgress(Interlocked.Read(ref transferred));
                        }
                        catch
                        {
                            // причины раздиражать окружающих - результат этого исключения бесполезный
                        }
                    }
                };

                // The lock on _handler stops the timer and the writers from reporting at the same
                // moment. Once the token is cancelled, nothing more is reported.
                void notifyProgress(long _transferred)
                {
                    log?.Trace($"{nameof(Execute)}. {nameof(notifyProgress)}. Begin.");
                    lock (_handler)
                    {
                        if (!cancellationTokenSource.IsCancellationRequested)
                        {
                            // A close code on the job context means the job is stopping.
                            // Cancelling aborts pending semaphore waits and stream writes in the
                            // context.
                            if (_destination?.JobContext?.ProcessCloseCode != null)
                            {
                                cancellationTokenSource.Cancel();
                            }
                            else
                            {
                                try
                                {
                                    // The empty array carries only the total. WriteToStream in the
                                    // folder handler skips zero-length chunks, so the file itself
                                    // is not touched.
                                    _handler.WriteChunk(_transferred, new byte[] { });
                                }
                                catch (Exception ex)
                                {
                                    // The handler's error is saved for Execute to rethrow, and
                                    // cancelling stops the download in progress.
                                    progressException = ex;
                                    cancellationTokenSource.Cancel();
                                }
                            }
                        }
                    }

                    log?.Trace($"{nameof(Execute)}. {nameof(notifyProgress)}. Return.");
                };


                using (var helperContext = new HelperContext(f.Stream, onWrite, cancellationTokenSource))
                {
                    // Starts the notifier before the action, so progress is reported during long
                    // stretches with no writes.
                    var notifyTask_ = Task.Run(notifyTask);
                    try
                    {
                        action(helperContext);
                        return;
                    }
                    finally
                    {
                        try
                        {
                            // Cancelling ends the notifier's loop. Errors from waiting on it are
                            // ignored.
                            helperContext.Cancel();
                            notifyTask_.Wait();
                        }
                        catch
                        {
                        }
                        // Throwing from finally replaces any exception the action threw.
                        if (progressException != null)
                            throw progressException;
                    }
                }


            }

        }

        /// <summary>
        /// Always null, so Execute logs nothing.
        /// </summary>
        protected NLog.Logger Log => null;
    }
}
