/*
 * Exposes the local or network file system as a destination. Folders and files are wrapped as
 * LocalFolderInfo and LocalFileInfo around DirectoryInfo and FileInfo, and bare names resolve
 * against the base class's CurrentFolder. Uploads copy the source into the target folder in
 * chunks, raising progress after each chunk, then poll until the copy reports a non-zero length.
 * Downloads stream the file to a FileDownloadHandler in 1 MiB chunks. On access denial, file
 * lookup and target opening reconnect and retry once for UNC paths, while upload, download and
 * delete retry through EnterWithSystemImpresonalization; other failures are logged and rethrown or
 * wrapped in DestinationException.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder.Network;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Threading;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
    using Defs = Net.Tortevik.DorneDex.Defs;
    /// <summary>
    /// Each folder and file passed to these overrides is cast to LocalFolderInfo or LocalFileInfo,
    /// so items of any other type fail with InvalidCastException.
    /// </summary>
    public class FolderFileHandler : FileHandlerBase
    {
        public FolderFileHandler(IDestination destination) : base(destination)
        {
        }

        /// <summary>
        /// Default and remote delimiters both come from PathSeparators, so local and remote paths
        /// use the same single backslash.
        /// </summary>
        protected override char DoGetDefaultPathDelimiter()
        {
            return PathSeparators[0];
        }

        protected override char DoGetRemotePathDelimiter()
        {
            return PathSeparators[0];
        }

        protected override char[] DoGetPathDelimiters()
        {
            return PathSeparators;
        }

        /// <summary>
        /// Path.Combine returns path2 alone when path2 is rooted, e.g. Combine(@"C:\a", @"D:\b")
        /// gives D:\b.
        /// </summary>
        protected override string DoCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        protected override IDestinationFolderInfo DoGetFolderByPath(string path)
        {
            // FixPath turns a path with one leading separator, such as \server\share, into
            // \\server\share before the existence check; a missing folder yields null rather than
            // an exception.
            path = FixPath(path);
            if (!Directory.Exists(path))
                return null;

            var folder = new LocalFolderInfo(new DirectoryInfo(path));
            return folder;
        }

        protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
        {
            Log.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoCreateFolderByPath), path);

            IDestinationFolderInfo folder;
            try
            {
                // An existing folder is reused rather than treated as an error, and
                // CreateDirectory also creates any missing parent folders; unlike
                // DoGetFolderByPath, the path is not passed through FixPath.
                var di = Directory.Exists(path) ? new DirectoryInfo(path) : Directory.CreateDirectory(path);
                folder = new LocalFolderInfo(di);
            }
            catch (Exception exception)
            {
                // Any failure is wrapped in a DestinationException whose final flag is false only
                // when the cause was UnauthorizedAccessException.
                throw new DestinationException(Defs.Messages.MessageResource.CreateDestinationExceptionInfo(1, 1102, 1020),
                    string.Format(Client.Resources.Data.Strings.Dst_FolderCreateError1, path),
                    exception,
                    !(exception is UnauthorizedAccessException));
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolderByPath), folder);
            return folder;
        }

        protected override IDestinationFolderInfo DoGetFolder(string name)
        {
            Log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoGetFolder), name);

            // A relative name needs a current folder, so a missing one throws instead of returning
            // null.
            var currentFolder = CurrentFolder;
            if (currentFolder == null)
                throw new DestinationException(
                    Defs.Messages.MessageResource.CreateDestinationExceptionInfo(1, 1100, 1010),
                    Client.Resources.Data.Strings.Dst_CurrentFolderNullError,
                    false);

            var path = Path.Combine(((LocalFolderInfo)currentFolder).DirectoryInfo.FullName, name);
            Log.Debug("{0}. Path: \"{1}\".", nameof(DoGetFolder), path);

            // A folder that does not exist yields null; nothing is created here, which is left to
            // DoCreateFolder.
            IDestinationFolderInfo folder = Directory.Exists(path) ? new LocalFolderInfo(new DirectoryInfo(path)) : null;
            Log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolder), folder);
            return folder;
        }

        protected override IDestinationFolderInfo DoCreateFolder(string name)
        {
            Log.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoCreateFolder), name);

            var currentFolder = CurrentFolder;
            if (currentFolder == null)
                throw new DestinationException(
                    Defs.Messages.MessageResource.CreateDestinationExceptionInfo(1, 1102, 1011),
                    Client.Resources.Data.Strings.Dst_CurrentFolderNullError,
                    false);

            var currentLocalFolder = (LocalFolderInfo)currentFolder;

            IDestinationFolderInfo folder;
            try
            {
                var path = Path.Combine(currentLocalFolder.DirectoryInfo.FullName, name);

                Log.Trace("{0}. Check if the folder exist. Path: \"{1}\".", nameof(DoCreateFolder), path);
                // Checking existence first lets an existing folder be returned instead of being
                // treated as a creation failure.
                var isExist = Directory.Exists(path);

                Log.Trace("{0}. Path: \"{1}\"; Exist: \"{2}\".", nameof(DoCreateFolder), path, isExist);
                var di = isExist ? new DirectoryInfo(path) : Directory.CreateDirectory(path);

                folder = new LocalFolderInfo(di);
            }
            catch (Exception exception)
            {
                // The catch block only gathers diagnostics before wrapping: the configured path,
                // the folder name, the user name and the password length, not the password itself.
                var cfg = (FolderConfiguration)Destination.Configuration;
                var folderAccessInfo = (FolderAccessInfo)cfg.AccessInfo;
                var userName = folderAccessInfo?.UserName;
                var passwordLength = folderAccessInfo?.Password?.Length;
                Log.Error(exception, "{0}. Can't create the folder. ConfigPath: \"{1}\"; FolderName: \"{2}\"; UserName: \"{3}\"; PasswordLength: \"{4}\".", nameof(DoCreateFolder), cfg.Path, name, userName, passwordLength);

                // For a UNC configured path, and only when error logging is enabled, the
                // connection state of its share is also logged.
                if (NetworkDrive2.IsPathUnc(cfg.Path) && Log.IsErrorEnabled)
                {
                    var shareName = NetworkDrive2.GetShareName(cfg.Path);
                    var connectionInfo = FolderConnection.GetConnectionInfo(shareName);
                    Log.Error("{0}. Current network connection status. ShareName: \"{1}\"; ConnectionInfo: \"{2}\".", nameof(DoCreateFolder), shareName, connectionInfo);
                }

                // As in DoCreateFolderByPath, the final flag is false only for
                // UnauthorizedAccessException; the message uses the folder name, not the full
                // path.
                throw new DestinationException(
                    Defs.Messages.MessageResource.CreateDestinationExceptionInfo(1, 1102, 1021),
                    string.Format(Client.Resources.Data.Strings.Dst_FolderCreateError1, name),
                    exception,
                    !(exception is UnauthorizedAccessException));
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolder), folder);
            return folder;
        }

        protected override IDestinationFolderInfo DoCreateRootFolderInfo()
        {
            // The root is the process's current working directory, so it depends on where the
            // process was started or last changed directory.
            var di = new DirectoryInfo(Directory.GetCurrentDirectory());
            var lf = new LocalFolderInfo(di);
            return lf;
        }

        protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
        {
            Log.Debug("{0}. Begin. Folder: \"{1}\"; FileName: \"{2}\".", nameof(DoGetFile), folder, fileName);
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            IDestinationFileInfo fileInfo;
            var path = Path.Combine(((LocalFolderInfo)folder).DirectoryInfo.FullName, fileName);
            Log.Debug("{0}. Path: \"{1}\".", nameof(DoGetFile), path);
            try
            {
                // A missing file yields null rather than an exception.
                fileInfo = File.Exists(path) ? new LocalFileInfo(new FileInfo(path)) : null;
            }
            catch (UnauthorizedAccessException exception)
            {
                // Access denial on a UNC path triggers one Destination.Connection.Reopen and a
                // single retry; a failed retry, or denial on a local path, is logged and rethrown.
                if (NetworkDrive2.IsPathUnc(path))
                {
                    Log.Warn(exception, "{0}. Reopening the destination and trying again...", nameof(DoGetFile));
                    try
                    {
                        Destination.Connection.Reopen();
                        fileInfo = File.Exists(path) ? new LocalFileInfo(new FileInfo(path)) : null;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, nameof(DoGetFile));
                        throw;
                    }
                }
                else
                {
                    Log.Error(exception, nameof(DoGetFile));
                    throw;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, nameof(DoGetFile));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFile), fileInfo);
            return fileInfo;
        }

        protected override IDestinationFileInfo DoGetFileById(string outId)
        {
            // Lookup by identifier is not available for folder destinations; files are found by
            // folder and name instead.
            throw new NotSupportedException(nameof(FolderFileHandler) + " does not support " + nameof(DoGetFileById) + " method.");
        }

        protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
        {
            Log.Debug("{0}. Begin. Folder: \"{1}\"; LocalFile: \"{2}\"; RemoteFile: \"{3}\".", nameof(DoUploadFile), folder, fileInfo, remoteFileName);

            var cfg = Destination.Configuration;

            IDestinationFileInfo uploadedFile;
            try
            {
                // The first attempt runs under the current identity; only an
                // UnauthorizedAccessException leads to the second attempt below.
                uploadedFile = UploadFileImpl(folder, fileInfo, remoteFileName);
            }
            catch (UnauthorizedAccessException)
            {
                // The retry passes folder, file and name as an object array, and the lambda
                // unpacks them by index in that order. If EnterWithSystemImpresonalization returns
                // false, the original exception is rethrown; otherwise uploadedFile comes from its
                // out parameter.
                if (!EnterWithSystemImpresonalization(x =>
                {
                    var targetFolder = x[0] as IDestinationFolderInfo;
                    var sourceFile = x[1] as LocalFileInfo;
                    var destinationFileName = x[2] as string;
                    var result = UploadFileImpl(targetFolder, sourceFile, destinationFileName);
                    return result;
                },
                out uploadedFile, false, folder, fileInfo, remoteFileName))
                    throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), uploadedFile);
            return uploadedFile;
        }

        private IDestinationFileInfo UploadFileImpl(IDestinationFolderInfo folder, LocalFileInfo sourceFile, string destinationFileName)
        {
            // Logging both the process account and the configured access account lets a permission
            // failure be matched to the identity that was in use.
            var envUserName = Environment.UserName;
            var envUserDomainName = Environment.UserDomainName;
            var envUserInteractive = Environment.UserInteractive;
            Log.Debug("{0}. Begin. Folder: \"{1}\"; SourceFile: \"{2}\"; RemoteFileName: \"{3}\"; EnvUserName: \"{4}\"; EnvDomainName: \"{5}\"; EnvUserInteractive: \"{6}\".", nameof(UploadFileImpl), folder, sourceFile, destinationFileName, envUserName, envUserDomainName, envUserInteractive);

            var folderAccessInfo = Destination.Configuration.AccessInfo as FolderAccessInfo;
            if (folderAccessInfo != null)
                Log.Debug("{0}. AccessUserName: \"{1}\"; AccessPasswordLength: \"{2}\".", nameof(UploadFileImpl), folderAccessInfo.UserName, folderAccessInfo.Password?.Length);
            else
                Log.Debug("{0}. Access info is null.", nameof(UploadFileImpl));

            var destination = (LocalFolderInfo)folder;

            FileInfo resultFile;
            try
            {
                Log.Trace("{0}. Check source and destination folders. SourceFolder: \"{1}\"; DestinationFolder: \"{2}\".",
                    nameof(UploadFileImpl), sourceFile.FileInfo.DirectoryName, destination.DirectoryInfo.FullName);
                // When the target folder is the source file's own folder, nothing is copied: the
                // source FileInfo is returned as the result, destinationFileName is ignored and no
                // progress is raised.
                if (ComparePaths(destination.DirectoryInfo.FullName, sourceFile.FileInfo.DirectoryName))
                {
                    Log.Debug("{0}. The source folder equals to the destination folder.", nameof(UploadFileImpl));
                    resultFile = sourceFile.FileInfo;
                }
                else
                {
                    var filePath = Path.Combine(destination.DirectoryInfo.FullName, destinationFileName);
                    Log.Debug("{0}. Creating destination file information... FilePath: \"{1}\".", nameof(UploadFileImpl), filePath);

                    resultFile = new FileInfo(filePath);
                    try
                    {
                        Log.Debug("{0}. Checkin if the remote file already exist... RemoteFile: \"{1}\".", nameof(UploadFileImpl), resultFile.FullName);
                        // A failed existence check or delete is only logged as a warning, and the
                        // copy still proceeds over whatever file remains.
                        if (resultFile.Exists)
                        {
                            Log.Debug("{0}. The destination file already exists. Deleting the destination file before uploading... File: \"{1}\".",
                                nameof(UploadFileImpl), resultFile.FullName);
                            resultFile.Delete();
                        }
                        else
                        {
                            Log.Debug("{0}. The destination file does not exists. File: \"{1}\".", nameof(UploadFileImpl), resultFile.FullName);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warn(exception, "{0}. Failed to check or delete the destination file before uploading. File: \"{1}\".", nameof(UploadFileImpl), resultFile.FullName);
                    }

                    // Large sources get a bigger buffer. A 300 MiB file is at least 256 MiB and
                    // uses 16 MiB chunks, while a 100 MiB file uses 4 MiB chunks.
                    var chunkSize = sourceFile.Length >= 256L * 1024 * 1024 ? 16 * 1024 * 1024 : 4 * 1024 * 1024;
                    var buffer = new byte[chunkSize];
                    Log.Debug("{0}. Uploading file with chunks. SourceFile: \"{1}\"; DestinationFile: \"{2}\"; ChunkSize: \"{3}\".",
                        nameof(UploadFileImpl), sourceFile.FileInfo.FullName, resultFile.FullName, buffer.Length);
                    // FileShare.Read lets other readers open the source during the copy but blocks
                    // writers.
                    using (var sourceStream =
                        File.Open(sourceFile.FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        Log.Debug("{0}. Opening destination file to write data... DestinationFile: \"{1}\".", nameof(UploadFileImpl), resultFile.FullName);
                        // The old copy was deleted above because OpenOrCreate does not truncate; a
                        // surviving larger file is cut to the written length after the copy.
                        using (var destinationStream = OpenDestinationFile(resultFile.FullName))
                        {
                            try
                            {
                                int bytesRead;
                                // Each pass writes exactly the bytes read and reports the source
                                // position as progress. A 10 MiB file with 4 MiB chunks reports 4,
                                // 8 and 10 MiB.
                                while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    Log.Trace("{0}. Writting the file chunk... From: \"{1}\"; To: \"{2}\".",
                                        nameof(UploadFileImpl), sourceStream.Position - bytesRead, sourceStream.Position);
                                    destinationStream.Write(buffer, 0, bytesRead);
                                    RaiseFileUploadProgress(folder, sourceFile, sourceStream.Position, Core.Upload.UploadStage.InProgress);
                                }

                                destinationStream.SetLength(destinationStream.Position);
                                destinationStream.Flush();
                            }
                            catch (Exception exception)
                            {
                                // The stream is closed before Delete because its FileShare.None
                                // handle would block deletion. A failed delete is only logged, and
                                // the original copy exception still propagates.
                                Log.Error(exception, "{0}. Failed to upload the file part.", nameof(UploadFileImpl));
                                try
                                {
                                    destinationStream.Close();
                                    Log.Debug("{0}. Delete the destination file... ResultFile: \"{1}\".", nameof(UploadFileImpl), resultFile.FullName);
                                    resultFile.Delete();
                                }
                                catch (Exception exception2)
                                {
                                    Log.Error(exception2, "{0}. Failed to delete the destination file.", nameof(UploadFileImpl));
                                }
                                throw;
                            }
                        }
                    }
                    // Refresh reloads the cached FileInfo so that its Length reflects the bytes
                    // just written.
                    resultFile.Refresh();
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "{0}. Filed to upload file on the destination. FolderPath: \"{1}\"; SourceFile: \"{2}\"; RemoteFileName: \"{3}\".",
                    nameof(UploadFileImpl), destination.Path, sourceFile.FileInfo.FullName, destinationFileName);
                throw;
            }

            var lfi = new LocalFileInfo(resultFile);
            // Polls every 500 ms for up to 30 seconds until the file reports a non-zero length,
            // then returns whatever was last read. For an empty source file the length stays zero,
            // so the loop runs the full 30 seconds.
            var stopWatch = Stopwatch.StartNew();
            try
            {
                var timeOut = TimeSpan.FromSeconds(30);
                while (stopWatch.Elapsed < timeOut)
                {
                    Log.Debug("{0}. Refresh the file info. File: \"{1}\".", nameof(UploadFileImpl), resultFile.FullName);
                    lfi.FileInfo.Refresh();
                    if (lfi.Length > 0)
                        break;
                    Thread.Sleep(500);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "{0}. Filed to create information about destination file. DestinationFile: \"{1}\".", nameof(UploadFileImpl), resultFile.FullName);
                throw;
            }
            finally
            {
                stopWatch.Stop();
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(UploadFileImpl), lfi);
            return lfi;
        }

        protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
        {
            // Resolves the target to CurrentFolder and delegates to the folder overload, so the
            // same access-denied retry applies.
            var folder = CurrentFolder;
            if (folder == null)
                throw new DestinationException(
                    Defs.Messages.MessageResource.CreateDestinationExceptionInfo(1, 1103, 1012),
                    Client.Resources.Data.Strings.Dst_CurrentFolderNullError,
                    false);

            return DoUploadFile(folder, fileInfo, remoteFileName);
        }

        private FileStream OpenDestinationFile(string filePath)
        {
            Log.Debug("{0}. Begin. FilePath: \"{1}\".", nameof(OpenDestinationFile), filePath);

            FileStream fileStream;
            try
            {
                // FileShare.None keeps the target exclusive while it is written. OpenOrCreate
                // reuses an existing file without truncating it.
                fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
            }
            catch (UnauthorizedAccessException exception) when (NetworkDrive2.IsPathUnc(filePath))
            {
                Log.Warn(exception, "{0}. Reopen the destination and try to create a file stream again.", nameof(OpenDestinationFile));
                try
                {
                    Destination.Connection.Reopen();
                    fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                }
                catch (Exception exception2)
                {
                    Log.Error(exception2, "{0}. Can't open the file stream. FilePath: \"{1}\".", nameof(OpenDestinationFile), filePath);
                    throw;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "{0}. Can't open the file stream. FilePath: \"{1}\".", nameof(OpenDestinationFile), filePath);
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(OpenDestinationFile), fileStream);
            return fileStream;
        }

        protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
        {
            Log.Debug("{0}. Begin. RemoteFileName: \"{1}\".", nameof(DoDownloadFile), fileDownloadHandler.FileInfo.Name);

            var sourceFile = (LocalFileInfo)fileDownloadHandler.FileInfo;
            var downloadToFolderHandler = fileDownloadHandler as FileDownloadToFolderHandler;
            if (downloadToFolderHandler != null)
            {
                // When downloading into the folder that already holds the source file, nothing is
                // written and the method returns at once.
                if (ComparePaths(downloadToFolderHandler.DirectoryInfo.FullName, sourceFile.FileInfo.DirectoryName))
                    return;
            }

            try
            {
                DownloadFileImpl(fileDownloadHandler);
            }
            catch (UnauthorizedAccessException)
            {
                bool result;
                // Same retry pattern as the upload: on a false return the original exception is
                // rethrown; the out value is only a placeholder result.
                if (!EnterWithSystemImpresonalization(x =>
                {
                    var handler = x[0] as FileDownloadHandler;
                    DownloadFileImpl(handler);
                    return true;
                },
                    out result, false, fileDownloadHandler))
                    throw;
            }

            Log.Debug("{0}. Return.", nameof(DoDownloadFile));
        }

        private void DownloadFileImpl(FileDownloadHandler fileDownloadHandler)
        {
            Log.Debug("{0}. Begin. FileDownloadHandler: \"{1}\".", nameof(DownloadFileImpl), fileDownloadHandler);

            var sourceFile = (LocalFileInfo)fileDownloadHandler.FileInfo;

            // Full reads hand the shared buffer itself to WriteChunk, so the same array is
            // refilled on the next read. A short read is copied into an exact-size array. A 2.5
            // MiB file gives chunks at offsets 0 and 1 MiB (shared buffer) and at 2 MiB (a new 0.5
            // MiB array).
            var buffer = new byte[1024 * 1024];
            Log.Debug("{0}. BufferSize: \"{1}\".", nameof(DownloadFileImpl), buffer.Length);

            using (var sourceStream = File.Open(sourceFile.FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var offset = 0L;
                int bytesRead;
                while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Log.Trace("{0}. Writting the file chunk... BytesRead: \"{1}\".", nameof(DownloadFileImpl), bytesRead);

                    byte[] chunk;
                    if (buffer.Length == bytesRead)
                    {
                        chunk = buffer;
                    }
                    else
                    {
                        chunk = new byte[bytesRead];
                        Array.Copy(buffer, chunk, bytesRead);
                    }
                    fileDownloadHandler.WriteChunk(offset, chunk);
                    // The offset is the running total of bytes delivered, so each chunk is placed
                    // right after the previous one.
                    offset += bytesRead;
                }
            }

            Log.Debug("{0}. Return.", nameof(DownloadFileImpl));
        }

        protected override void DoDeleteFile(IDestinationFileInfo file)
        {
            Log.Debug("{0}. Begin. File: \"{1}\".", nameof(DoDeleteFile), file);

            var sourceFile = (LocalFileInfo)file;

            try
            {
                // File.Delete does not throw for a missing file, so deleting twice is harmless;
                // access denial falls to the retry below.
                File.Delete(sourceFile.FileInfo.FullName);
            }
            catch (UnauthorizedAccessException)
            {
                bool result;
                // The retry passes only the full path, which the lambda reads back as element
                // zero.
                if (!EnterWithSystemImpresonalization(x =>
                {
                    var path = x[0] as string;
                    File.Delete(path);
                    return true;
                },
                    out result, false, sourceFile.FileInfo.FullName))
                    throw;
            }

            Log.Debug("{0}. Return.", nameof(DoDeleteFile));
        }

        protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
        {
            Log.Debug("{0}. Begin. Folder: \"{1}\"; Mask: \"{2}\"; ItemType: \"{3}\".", nameof(DoSearch), folder, mask, itemType);

            var sourceFolder = (LocalFolderInfo)folder;

            // Items are first matched by the file system's wildcard mask, then filtered again by
            // the expression built from the same mask, so a name must satisfy both.
            var regex = GetFileMaskExpression(mask);

            IEnumerable<IDestinationItemInfo> dis;
            switch (itemType)
            {
                case null:
                    var directoryInfos = sourceFolder.DirectoryInfo.GetDirectories(mask).Select(x => new LocalFolderInfo(x));
                    var fileInfos = sourceFolder.DirectoryInfo.GetFiles(mask).Select(x => new LocalFileInfo(x));
                    // With no item type, folders come before files, and Union drops items that
                    // compare equal.
                    dis = directoryInfos.Union<IDestinationItemInfo>(fileInfos);
                    break;
                case DestinationItemType.Folder:
                    dis = sourceFolder.DirectoryInfo.GetDirectories(mask).Select(x => new LocalFolderInfo(x));
                    break;
                case DestinationItemType.File:
                    dis = sourceFolder.DirectoryInfo.GetFiles(mask).Select(x => new LocalFileInfo(x));
                    break;
                default:
                    // Any other item type value yields an empty result rather than an error.
                    dis = Enumerable.Empty<IDestinationItemInfo>();
                    break;
            }

            var items = dis.Where(p => regex.IsMatch(p.Name)).ToArray();

            Log.Debug("{0}. Return Count: \"{1}\".", nameof(DoSearch), items.Length);
            return items;
        }

        protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
        {
            var folder = CurrentFolder;
            // Unlike the other current-folder checks, the error code uses the configured
            // destination type id instead of a fixed 1.
            if (folder == null)
                throw new DestinationException(
                    Defs.Messages.MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, 1106, 1013),
                    Client.Resources.Data.Strings.Dst_CurrentFolderNullError,
                    false);

            return DoSearch(folder, mask, itemType);
        }

        /// <summary>
        /// Trims directory separators from both ends and compares ignoring case under the current
        /// culture, so "C:\Data\" matches "c:\data". A null or empty path matches only another null
        /// or empty path.
        /// </summary>
        private static bool ComparePaths(string path1, string path2)
        {
            path1 = path1?.Trim(Path.DirectorySeparatorChar);
            path2 = path2?.Trim(Path.DirectorySeparatorChar);

            if (string.IsNullOrEmpty(path1))
                return string.IsNullOrEmpty(path2);

            return !string.IsNullOrEmpty(path2) && path1.Equals(path2, StringComparison.CurrentCultureIgnoreCase);
        }

        private static string FixPath(string path)
        {
            // Paths of two characters or fewer, and paths that do not start with exactly one
            // separator, are returned unchanged. For example, "C:\x" and "\\srv\s" stay as they
            // are, while "\srv\s" becomes "\\srv\s".
            if (string.IsNullOrEmpty(path) || path.Length <= 2)
                return path;

            if (path[0] != Path.DirectorySeparatorChar || path[1] == Path.DirectorySeparatorChar)
                return path;
            return $"{Path.DirectorySeparatorChar}{path}";
        }

        #region Properties

        /// <summary>
        /// Each access asks NLog for the class logger rather than caching it in a field.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        #endregion Properties

        #region Data
        /// <summary>
        /// Holds a single backslash; its first element supplies both the default and the remote
        /// delimiter.
        /// </summary>
        private static readonly char[] PathSeparators = { '\\' };
        #endregion Data
    }
}
