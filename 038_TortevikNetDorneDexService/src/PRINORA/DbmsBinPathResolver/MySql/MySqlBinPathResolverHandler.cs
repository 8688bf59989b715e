/*
 * Reports whether MySQL or MariaDB client binaries can be found and, if not, downloads and unpacks
 * an archive of them in the background. GetBinPathInfo asks the detector and returns either the
 * found path or the catalog's available versions. StartDownload allows one download at a time:
 * under SyncRoot it records a cancellation source and the URL, sends a started callback, and
 * starts Run on a long-running task. Run downloads into the default unpack directory, extracts,
 * locates the bin folder, then removes temporary files, clears the shared fields and sends an
 * ended callback with the outcome. CancelDownload cancels the running download only when its URL
 * matches. Callback failures are logged as warnings and never stop a download.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql
{
    /// <summary>
    /// Handler for MySQL/MariaDB bin path resolver.
    /// </summary>
    public static class MySqlBinPathResolverHandler
    {
        /// <summary>
        /// Guards _cts and _currentUrl together; both are set in StartDownload and cleared in Run
        /// only inside this lock.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static CancellationTokenSource? _cts;
        /// <summary>
        /// A non-null _currentUrl marks a download as active; StartDownload refuses a new one while
        /// it is set.
        /// </summary>
        private static string? _currentUrl;

        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the current state of the MySQL/MariaDB bin path resolver.
        /// </summary>
        public static MySqlBinPathInfo GetBinPathInfo(ServiceContext serviceContext)
        {
            Log.Debug($"{nameof(GetBinPathInfo)}. Begin.");

            MySqlBinPathInfo result;
            try
            {
                // A null or empty path selects NotDetected. Only that branch queries the download
                // catalog through serviceContext.
                var detectedPath = MySqlBinPathDetector.Detect();
                var defaultUnpackDirectory = MySqlBinPathDetector.GetDefaultUnpackDirectory();

                result = !string.IsNullOrEmpty(detectedPath)
                    ? new MySqlBinPathInfo
                    {
                        Status = MySqlBinPathStatus.Detected,
                        DetectedPath = detectedPath,
                        DefaultUnpackDirectory = defaultUnpackDirectory,
                    }
                    : new MySqlBinPathInfo
                    {
                        Status = MySqlBinPathStatus.NotDetected,
                        AvailableVersions = MySqlBinFilesDownloadCatalog.GetVersions(serviceContext),
                        DefaultUnpackDirectory = defaultUnpackDirectory,
                    };
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetBinPathInfo));
                throw;
            }

            Log.Debug($"{nameof(GetBinPathInfo)}. Return: \"{result}\".");
            return result;
        }

        /// <summary>
        /// Starts an asynchronous download of the specified MySQL/MariaDB bin files archive.
        /// </summary>
        public static void StartDownload(ServiceContext serviceContext, string downloadUrl)
        {
            Log.Debug($"{nameof(StartDownload)}. Begin. Url: \"{downloadUrl}\".");

            CancellationTokenSource cts;
            lock (SyncRoot)
            {
                // A second request while one runs throws, even for the same URL. It throws before
                // any callback is sent or task started.
                if (_currentUrl != null)
                {
                    Log.Debug($"{nameof(StartDownload)}. A download is already in progress: \"{_currentUrl}\".");
                    throw new InvalidOperationException("A MySQL bin files download is already in progress.");
                }

                // Each download gets its own source. Run owns it and disposes it when it finishes.
                cts = new CancellationTokenSource();
                _cts = cts;
                _currentUrl = downloadUrl;
            }

            try
            {
                // The started callback is sent outside the lock. If it fails, the failure is only
                // logged and the download still starts.
                serviceContext.DesktopCallback?.MySqlBinFilesDownloadStarted(downloadUrl);
            }
            catch (Exception x)
            {
                Log.Warn(x, $"{nameof(StartDownload)}. Failed to deliver started callback.");
            }

            // The token is not passed to StartNew, so Run always executes; its finally clears the
            // fields and sends the ended callback even after an early cancel.
            Task.Factory.StartNew(
                    () => Run(serviceContext, downloadUrl, cts),
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);

            // Returns as soon as the task is queued; the outcome reaches the desktop only through
            // the ended callback.
            Log.Debug($"{nameof(StartDownload)}. Return.");
        }

        /// <summary>
        /// Requests cancellation of the currently running MySQL/MariaDB bin files download for the specified URL.
        /// </summary>
        public static void CancelDownload(string downloadUrl)
        {
            Log.Debug($"{nameof(CancelDownload)}. Begin. Url: \"{downloadUrl}\".");

            try
            {
                CancellationTokenSource? cts;
                lock (SyncRoot)
                {
                    cts = _cts;
                    if (_currentUrl == null || !string.Equals(_currentUrl, downloadUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Debug($"{nameof(CancelDownload)}. No matching active download.");
                        cts = null;
                    }
                }

                cts?.Cancel();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CancelDownload));
                throw;
            }

            Log.Debug($"{nameof(CancelDownload)}. Return.");
        }

        private static void Run(ServiceContext serviceContext, string downloadUrl, CancellationTokenSource cts)
        {
            Log.Debug($"{nameof(Run)}. Begin. Url: \"{downloadUrl}\".");

            // Starts as Error so any exit that does not reach 295 is reported as a failure.
            ActionResult actionResult = ActionResult.Error;
            string? errorMessage = null;
            string? detectedPath = null;
            string? archiveFilePath = null;
            string? extractDirectoryPath = null;
            // Records whether the extract folder existed before this run. The finally block uses
            // this to decide whether it may delete the folder.
            bool extractDirectoryExisted = false;

            try
            {
                // A null directory becomes an InvalidOperationException, which the general catch
                // reports as Error with this message.
                var defaultUnpackDirectory = MySqlBinPathDetector.GetDefaultUnpackDirectory()
                                             ?? throw new InvalidOperationException("Default unpack directory is not configured.");

                Directory.CreateDirectory(defaultUnpackDirectory);

                var archiveFileName = MakeFileName(downloadUrl) ?? "mysql-bin-files.zip";
                archiveFilePath = Path.Combine(defaultUnpackDirectory, archiveFileName);
                extractDirectoryPath = Path.Combine(defaultUnpackDirectory, Path.GetFileNameWithoutExtension(archiveFileName));
                extractDirectoryExisted = Directory.Exists(extractDirectoryPath);

                var downloader = new MySqlBinFilesArchiveDownloader();
                // Progress events from the downloader are tagged Downloading and those from the
                // extractor Extracting. The desktop can therefore tell the two phases apart on one
                // progress channel.
                downloader.ProgressChanged += percent =>
                    NotifyProgress(serviceContext, downloadUrl, percent, MySqlBinFilesDownloadStage.Downloading);
                downloader.Download(downloadUrl, archiveFilePath, cts.Token);

                // A cancel requested while Download ran ends the run here as Cancel, even if
                // Download returned normally, so extraction never starts.
                cts.Token.ThrowIfCancellationRequested();

                var extractor = new MySqlBinFilesArchiveExtractor();
                extractor.ProgressChanged += percent =>
                    NotifyProgress(serviceContext, downloadUrl, percent, MySqlBinFilesDownloadStage.Extracting);
                extractor.Extract(archiveFilePath, extractDirectoryPath, cts.Token);

                cts.Token.ThrowIfCancellationRequested();

                // The folder named after the archive, which it is unpacked into, is searched first;
                // the whole unpack directory is the fallback.
                detectedPath = MySqlBinPathDetector.FindBinPath(extractDirectoryPath);
                if (string.IsNullOrEmpty(detectedPath))
                {
                    detectedPath = MySqlBinPathDetector.FindBinPath(defaultUnpackDirectory);
                }

                // If neither search finds the bin folder, the run ends as Error with this message.
                if (string.IsNullOrEmpty(detectedPath))
                {
                    throw new InvalidOperationException("Failed to locate a bin folder containing mysql.exe or mariadb.exe inside the extracted archive.");
                }

                actionResult = ActionResult.Success;
            }
            catch (OperationCanceledException)
            {
                Log.Debug($"{nameof(Run)}. Cancelled.");
                // A cancelled run reports no error message and no path.
                actionResult = ActionResult.Cancel;
                detectedPath = null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(Run));
                actionResult = ActionResult.Error;
                // Only the Error outcome carries a message, which is sent to the desktop in the
                // ended callback.
                errorMessage = ex.Message;
                detectedPath = null;
            }
            finally
            {
                // The archive is always removed. The extract folder is kept only on Success, since
                // it is the result, or when it was there before this run.
                TryDeleteArchive(archiveFilePath);
                if (actionResult != ActionResult.Success && !extractDirectoryExisted)
                {
                    TryDeleteExtractDirectory(extractDirectoryPath);
                }

                // The fields are cleared only while they still refer to this run's source, so a
                // run never clears state that belongs to another download.
                lock (SyncRoot)
                {
                    if (ReferenceEquals(_cts, cts))
                    {
                        _cts = null;
                        _currentUrl = null;
                    }
                }

                cts.Dispose();

                // The ended callback is sent last, after the fields are cleared. A receiver can
                // therefore start a new download from it without getting the in-progress
                // exception.
                try
                {
                    serviceContext.DesktopCallback?.MySqlBinFilesDownloadEnded(downloadUrl, actionResult, errorMessage, detectedPath);
                }
                catch (Exception x)
                {
                    Log.Warn(x, $"{nameof(Run)}. Failed to deliver ended callback.");
                }
            }

            Log.Debug($"{nameof(Run)}. Return. Result: \"{actionResult}\"; BinPath: \"{detectedPath}\".");
        }

        /// <summary>
        /// Failures are swallowed so that a desktop callback error never aborts a download or
        /// extraction.
        /// </summary>
        private static void NotifyProgress(ServiceContext serviceContext, string url, double percent, MySqlBinFilesDownloadStage stage)
        {
            try
            {
                serviceContext.DesktopCallback?.MySqlBinFilesDownloadProgress(url, percent, stage);
            }
            catch (Exception x)
            {
                Log.Warn(x, $"{nameof(NotifyProgress)}. Failed to deliver progress callback.");
            }
        }

        private static void TryDeleteArchive(string? archiveFilePath)
        {
            // The path is still null when Run failed before building it, for example when no
            // unpack directory is configured.
            if (string.IsNullOrEmpty(archiveFilePath))
            {
                return;
            }

            try
            {
                if (File.Exists(archiveFilePath))
                {
                    File.Delete(archiveFilePath);
                }
            }
            catch (Exception x)
            {
                Log.Warn(x, $"{nameof(TryDeleteArchive)}. Failed to delete temporary archive \"{archiveFilePath}\".");
            }
        }

        private static void TryDeleteExtractDirectory(string? extractDirectoryPath)
        {
            if (string.IsNullOrEmpty(extractDirectoryPath))
            {
                return;
            }

            try
            {
                if (Directory.Exists(extractDirectoryPath))
                {
                    // A recursive delete removes a partly extracted tree, not only an empty
                    // folder.
                    Directory.Delete(extractDirectoryPath, recursive: true);
                }
            }
            catch (Exception x)
            {
                Log.Warn(x, $"{nameof(TryDeleteExtractDirectory)}. Failed to delete temporary extract directory \"{extractDirectoryPath}\".");
            }
        }

        /// <summary>
        /// Takes the last segment of the URI's decoded LocalPath, so the query string is ignored
        /// and "a%20b.zip" yields "a b.zip". A path ending in "/" yields null, and Run then uses
        /// "mysql-bin-files.zip". A malformed URL makes new Uri throw; the exception is logged and
        /// null is returned.
        /// </summary>
        private static string? MakeFileName(string url)
        {
            try
            {
                var fileName = Path.GetFileName(new Uri(url).LocalPath);
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                foreach (var invalidChar in Path.GetInvalidFileNameChars())
                {
                    // Each character that is invalid in a file name becomes '_', so the result can
                    // be combined with the unpack directory.
                    fileName = fileName.Replace(invalidChar, '_');
                }

                return fileName;
            }
            catch (Exception x)
            {
                Log.Warn(x, $"{nameof(MakeFileName)}. Failed to derive file name from \"{url}\".");
                return null;
            }
        }
    }
}
