using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.Net.DorneDex.Service.MonitoringFolder
{
    using System.Collections.Generic;
    using System.IO;

    public static class DriveScanner
    {
        private static readonly dynamic _fileSystemObject;

        static DriveScanner()
        {
            try
            {
                // FileSystemObject can be missing or blocked; a failure leaves the field null and
                // every fast size lookup then fails.
                _fileSystemObject = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0D43FE01-F093-11CF-8940-00A0C9054228")));
            }
            catch
            {
                // ignored
            }
        }

        private static bool TryGetDirectorySizeFast(DirectoryInfo directory, out long size)
        {
            size = 0;
            try
            {
                var folder = _fileSystemObject?.GetFolder(directory.FullName);

                // The COM size comes back as a variant, so it is read through its string form;
                // throwing or non-numeric values count as a failed lookup.
                return folder!= null && long.TryParse(folder.Size.ToString(), out size);
            }
            catch
            {
                // ignored
            }

            return false;
        }

        public static DirectorySizeInfo GetDirectorySizeInfo(CancellationToken cancellationToken, DirectoryInfo directoryInfo, long minDirecrotySize)
        {
            var dirSizeInfos = new List<DirectorySizeInfo>();

            var info = new DirectorySizeInfo
            {
                IsLimitedAccess = false,
                Name = directoryInfo.Name,
                Size = 0,
                Children = dirSizeInfos
            };
            info.SetIdByString(directoryInfo.FullName);

            // A failed fast lookup only marks limited access and still walks the folder by hand; a
            // readable folder under the threshold returns at once with no children.
            if (!TryGetDirectorySizeFast(directoryInfo, out var dirSize))
                info.IsLimitedAccess = true;
            else if (dirSize < minDirecrotySize)
            {
                info.Size = dirSize;
                return info;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Reparse points are skipped so links and junctions are neither counted twice nor
                // followed into loops.
                var files = directoryInfo.GetFiles("*", SearchOption.TopDirectoryOnly).Where(p => !p.Attributes.HasFlag(FileAttributes.ReparsePoint));
                cancellationToken.ThrowIfCancellationRequested();

                foreach (var fileInfo in files)
                {
                    try
                    {
                        // An unreadable file is left out of the total and the folder is flagged,
                        // so Size can be a lower bound.
                        info.Size += fileInfo.Length;
                    }
                    catch
                    {
                        info.IsLimitedAccess = true;
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch
            {
                info.IsLimitedAccess = true;
            }


            try
            {
                var directories = directoryInfo.GetDirectories("*", SearchOption.TopDirectoryOnly).Where(p => !p.Attributes.HasFlag(FileAttributes.ReparsePoint));
                cancellationToken.ThrowIfCancellationRequested();

                foreach (var di in directories)
                {
                    try
                    {
                        var result = GetDirectorySizeInfo(cancellationToken, di, minDirecrotySize);
                        info.Size += result.Size;

                        // Every child adds to the parent total, but only children strictly above
                        // the threshold are kept in the tree; one exactly at the threshold is
                        // dropped.
                        if (result.Size <= minDirecrotySize)
                            continue;

                        result.Parent = info;
                        dirSizeInfos.Add(result);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation must escape; the catch below would otherwise turn it into a
                        // limited-access flag.
                        throw;
                    }
                    catch
                    {
                        info.IsLimitedAccess = true;
                    }
                }
            }
            catch
            {
                info.IsLimitedAccess = true;
            }

            return info;
        }

        public static Task<DirectorySizeInfo> GetDirectorySizeInfoAsync(CancellationToken cancellationToken, DirectoryInfo directoryInfo, long minDirecrotySize)
        {
            return Task.Run(() =>
            {
                return GetDirectorySizeInfo(cancellationToken, directoryInfo, minDirecrotySize);
            });
        }

        public static async Task<IEnumerable<DirectorySizeInfo>> GetDriveSizeInfosAsync(CancellationToken cancellationToken, IEnumerable<DriveInfo> drives, long minDirecrotySize)
        {
            if (drives == null)
                drives = DriveInfo.GetDrives()
                    .Where(p => p.IsReady)
                    .Where(p => p.DriveType != DriveType.CDRom)
                    .Where(p => p.DriveType != DriveType.Network);

            cancellationToken.ThrowIfCancellationRequested();

            var tasks = new List<Task<DirectorySizeInfo>>();
            // Each drive gets its own long-running thread so deep walks do not hold pool threads.
            var creationOptions = TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach;

            foreach (var d in drives)
            {
                var drive = d;

                var task = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        return DriveScanner.GetDirectorySizeInfo(cancellationToken, drive.RootDirectory, minDirecrotySize);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch
                    {
                        // A drive that fails for reasons other than cancellation is dropped from
                        // the result rather than failing the whole scan.
                        return null;
                    }
                }, creationOptions);

                tasks.Add(task);
            }

            var result = await Task.WhenAll(tasks.ToArray());

            return result.Where(p => p != null).ToArray();
        }
    }
}
