/*
 * Carries out file and folder operations for a OneDrive destination by casting
 * Destination.Connection to OneDriveConnection and passing its Client to OneDriveHelper or to
 * request objects. Each operation follows the same pattern: log the inputs, delegate the work, log
 * the result, and log and rethrow any exception. Path-based lookups and creation split the path
 * and walk from the connection's RootFolderInfo, while name-based calls and the overloads without
 * a folder use CurrentFolder. Uploads and downloads stop once the job context has a close code.
 * Search either lists a folder's children or runs a service search, then filters the items by mask
 * and wraps them as file or folder infos.
 */
using System;
using System.IO;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;
using Net.Tortevik.DorneDex.Tools.Task;
using IDestinationFileInfo = Net.Tortevik.DorneDex.Destination.Core.IDestinationFileInfo;
using IDestinationFolderInfo = Net.Tortevik.DorneDex.Destination.Core.IDestinationFolderInfo;
using LocalFileInfo = Net.Tortevik.DorneDex.Destination.Core.LocalFileInfo;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Live
{
    public class OneDriveFileHandler : FileHandlerBase
    {
        /// <summary>
        /// Order matters, because the delimiter overrides index into this array: index 0 ('\\') is
        /// the remote delimiter and index 1 ('/') is the default.
        /// </summary>
        public static readonly char[] PathSeparators = new[] { '\\', '/' };

        public OneDriveFileHandler(IDestination destination) : base(destination)
        {
        }

        protected override IDestinationFileInfo DoGetFileById(string outId)
        {
            var log = Log;

            log.Debug("{0}. Id: \"{1}\"", nameof(DoGetFileById), outId);
            IDestinationFileInfo result;

            try
            {
                // Looks the file up by its service item id, independent of CurrentFolder.
                result = OneDriveHelper.GetFileById((Destination.Connection as OneDriveConnection).Client, outId);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoGetFileById));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFileById), result);

            return result;
        }

        protected override char DoGetDefaultPathDelimiter()
        {
            return PathSeparators[1];
        }

        protected override char DoGetRemotePathDelimiter()
        {
            return PathSeparators[0];
        }

        protected override char[] DoGetPathDelimiters()
        {
            return PathSeparators;
        }

        protected override IDestinationFolderInfo DoGetFolderByPath(string path)
        {
            var log = Log;

            log.Debug("{0}. Path: \"{1}\"", nameof(DoGetFolderByPath), path);
            IDestinationFolderInfo result;

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;

                // Segments are split with empty entries removed, so a path like "/a//b/" gives "a"
                // and "b", and an empty path gives no segments. The walk starts at the root, not
                // at CurrentFolder.
                result = OneDriveHelper.GetFolder(oneDriveConnection.Client, oneDriveConnection.RootFolderInfo,
                    path.Split(PathDelimiters, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoGetFolderByPath));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFolderByPath), result);

            return result;
        }

        protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
        {
            var log = Log;

            log.Debug("{0}. Path: \"{1}\"", nameof(DoCreateFolderByPath), path);
            IDestinationFolderInfo result;

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;

                // Uses the same splitting as DoGetFolderByPath and also resolves from the root
                // folder.
                result = OneDriveHelper.CreateFolder(oneDriveConnection.Client, oneDriveConnection.RootFolderInfo,
                    path.Split(PathDelimiters, StringSplitOptions.RemoveEmptyEntries), true);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoCreateFolderByPath));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoCreateFolderByPath), result);

            return result;
        }

        protected override IDestinationFolderInfo DoGetFolder(string name)
        {
            var log = Log;

            log.Debug("{0}. Name: \"{1}\"", nameof(DoGetFolder), name);
            IDestinationFolderInfo result;

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;
                var currentFolder = CurrentFolder as OneDriveFolderInfo;

                // Looks up a single name directly under CurrentFolder; no path splitting is done
                // here.
                result = OneDriveHelper.GetFolder(oneDriveConnection.Client, currentFolder, name);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoGetFolder));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFolder), result);

            return result;
        }

        protected override IDestinationFolderInfo DoCreateFolder(string name)
        {
            var log = Log;

            log.Debug("{0}. Name: \"{1}\"", nameof(DoCreateFolder), name);
            IDestinationFolderInfo result;

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;
                var currentFolder = CurrentFolder as OneDriveFolderInfo;

                result = OneDriveHelper.CreateFolder(oneDriveConnection.Client, currentFolder, name);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoCreateFolder));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoCreateFolder), result);

            return result;
        }

        protected override IDestinationFolderInfo DoCreateRootFolderInfo()
        {
            var log = Log;

            log.Debug(nameof(DoCreateRootFolderInfo));
            IDestinationFolderInfo result;

            try
            {
                // Asks the service for the drive root and does not reuse the connection's cached
                // RootFolderInfo.
                result = OneDriveHelper.GetRootFolder((Destination.Connection as OneDriveConnection).Client);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoCreateRootFolderInfo));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoCreateRootFolderInfo), result);

            return result;
        }

        protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
        {
            var log = Log;

            log.Debug("{0}. Folder: \"{1}\"; FileName: \"{2}\"", nameof(DoGetFile), folder, fileName);
            IDestinationFileInfo result;

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;
                var folderInfo = folder as OneDriveFolderInfo;

                // Looks up the file by name inside the given folder, which must be a
                // OneDriveFolderInfo.
                result = OneDriveHelper.GetFile(oneDriveConnection.Client, folderInfo, fileName);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoGetFile));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoGetFile), result);

            return result;
        }

        protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
        {
            var log = Log;

            log.Debug("{0}. Folder: \"{1}\"; FileInfo: \"{2}\"; RemoteFileName: \"{3}\"", nameof(DoUploadFile), folder,
                fileInfo, remoteFileName);
            IDestinationFileInfo result;

            try
            {
                // The actual upload runs through TaskTools.TryWithSystemImpersonalization, which
                // is given UnauthorizedAccessException as its exception type.
                result = TaskTools.TryWithSystemImpersonalization(() => UploadFileImpl(folder, fileInfo, remoteFileName),
                    typeof(UnauthorizedAccessException));
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoUploadFile));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoUploadFile), result);

            return result;
        }

        IDestinationFileInfo UploadFileImpl(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
        {
            var log = Log;

            log.Debug("{0}. RemoteFolder: \"{1}\"; LocalFile: \"{2}\"; RemoteFileName: \"{3}\"",
                nameof(UploadFileImpl), folder, fileInfo, remoteFileName);
            IDestinationFileInfo result;

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;
                var folderInfo = folder as OneDriveFolderInfo;

                var jobContext = Destination.JobContext;

                // Shared-read access lets other readers open the local file during the upload. The
                // stream is disposed only after Execute returns, so the whole upload must finish
                // inside this block.
                using (Stream fs = fileInfo.FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var uploadRequest =
                        new Net.Tortevik.Client.OneDrive.Business.Interaction.OneDriveFileUploadRequest(folderInfo.ServiceFolderInfo.Id, remoteFileName, fs)
                        {
                            CancellationPending = () => jobContext?.ProcessCloseCode.HasValue == true
                        };

                    // Each progress event reports the stream position reached so far under the
                    // ExecuteUpload stage.
                    uploadRequest.UploadProgress += (sender, args) =>
                        {
                            RaiseFileUploadProgress(folder, fileInfo, args.Position, UploadStage.ExecuteUpload);
                        };

                    // The service's response item becomes the returned file info.
                    result = new OneDriveFileInfo(oneDriveConnection.Client.Execute(uploadRequest).Data);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(UploadFileImpl));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(UploadFileImpl), result);

            return result;
        }

        protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
        {
            var log = Log;

            log.Debug("{0}. LocalFile: \"{1}\"; RemoteFileName: \"{2}\"", nameof(UploadFileImpl), fileInfo, remoteFileName);
            IDestinationFileInfo result;

            try
            {
                // Routes through the folder overload with CurrentFolder, so this upload also gets
                // the impersonation wrapper, and each step is logged once per layer.
                result = DoUploadFile(CurrentFolder, fileInfo, remoteFileName);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoUploadFile));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoUploadFile), result);

            return result;
        }

        protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
        {
            var oneDriveFileInfo = fileDownloadHandler.FileInfo;

            var log = Log;

            log.Debug("{0}. LocalFolder: \"{1}\"; RemoteFile: \"{2}\"", nameof(DoDownloadFile),
                fileDownloadHandler.LocalDestinationName, oneDriveFileInfo.Name);

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;
                var oneDriveFile = oneDriveFileInfo as OneDriveFileInfo;

                var jobContext = Destination.JobContext;

                // The download handler goes to the request, which handles the received content;
                // cancellation uses the same close-code check as upload.
                var downloadRequest = new Net.Tortevik.Client.OneDrive.Business.Interaction.OneDriveFileDownloadRequest(
                    oneDriveFile.Id, fileDownloadHandler)
                {
                    CancellationPending = () => jobContext?.ProcessCloseCode.HasValue == true
                };

                oneDriveConnection.Client.Execute(downloadRequest);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoDownloadFile));
                throw;
            }

            log.Debug("{0}. Return", nameof(DoDownloadFile));
        }

        protected override void DoDeleteFile(IDestinationFileInfo file)
        {
            var log = Log;

            log.Debug("{0}. Name: \"{1}\"", nameof(DoDeleteFile), file);

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;
                var oneDriveFile = file as OneDriveFileInfo;

                // Deletes the item by its service id; the file must be a OneDriveFileInfo.
                var deleteRequest =
                    new Net.Tortevik.Client.OneDrive.Business.Interaction.OneDriveItemDeleteRequest(oneDriveFile.Id);

                oneDriveConnection.Client.Execute(deleteRequest);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoDeleteFile));
                throw;
            }

            log.Debug("{0}. Return", nameof(DoDeleteFile));
        }

        protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
        {
            var log = Log;

            log.Debug("{0}. Folder: \"{1}\"; Mask: \"{2}\"; ItemType: \"{3}\"", nameof(DoSearch), folder, mask, itemType);
            IDestinationItemInfo[] result;

            try
            {
                var oneDriveConnection = Destination.Connection as OneDriveConnection;

                var folderInfo = folder as OneDriveFolderInfo;
                string itemTypeStr;
                // A null itemType maps to an empty string, but the filters below test
                // itemType.HasValue first, so the empty string is never compared.
                switch (itemType)
                {
                    case DestinationItemType.File:
                        itemTypeStr = "file";
                        break;
                    case DestinationItemType.Folder:
                        itemTypeStr = "folder";
                        break;
                    default:
                        itemTypeStr = string.Empty;
                        break;
                }
                // Turns the wildcard mask into the expression that the final name filter applies.
                var expression = FileHandlerBase.GetFileMaskExpression(mask);
                var folderId = folderInfo.ServiceFolderInfo.Id;
                // An empty mask or "*.*" lists the folder's children. Any other mask runs a
                // service search, keeping only items whose ParentId contains this folder id. Both
                // results then keep only "file" or "folder" items whose names match the
                // expression. For example, mask "*.bak" with itemType File searches the service
                // and returns the matching files in this folder. Because of that type filter,
                // CreateDestinationItemInfo never reaches its throwing branch from here.
                result = ((string.IsNullOrEmpty(mask) || (mask == "*.*")
                                 ? OneDriveHelper.GetFiles(oneDriveConnection.Client, folderId, info => !itemType.HasValue || (info.Type == itemTypeStr)) 
                                 : OneDriveHelper.SearchFileItems(oneDriveConnection.Client, mask, info => info.ParentId.Contains(folderId) && (!itemType.HasValue || (info.Type == itemTypeStr))))
                             .Where(x => ((x.Type == "file") || (x.Type == "folder")) && expression.IsMatch(x.Name))
                             .Select(x => CreateDestinationItemInfo(x, folderInfo))).ToArray();
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoSearch));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoSearch), result);

            return result;
        }

        protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
        {
            var log = Log;

            log.Debug("{0}. Mask: \"{1}\"; ItemType: \"{2}\"", nameof(DoSearch), mask, itemType);
            IDestinationItemInfo[] result;

            try
            {
                // Searches CurrentFolder with the same mask and type rules as the folder overload.
                result = DoSearch(CurrentFolder, mask, itemType);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoSearch));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\"", nameof(DoSearch), result);

            return result;
        }

        static IDestinationItemInfo CreateDestinationItemInfo(Net.Tortevik.Client.OneDrive.Business.Model.OneDriveFileItemInfo item, OneDriveFolderInfo parentFolder)
        {
            // Folders keep a link to the folder they were found in; any type other than "file" or
            // "folder" raises ArgumentException.
            switch (item.Type)
            {
                case "file":
                    return new OneDriveFileInfo(item);
                case "folder":
                    return new OneDriveFolderInfo(item, parentFolder);
                default:
                    throw new ArgumentException(string.Format(Strings.Dst_IncorrectItemTypeError2, item.Type, "file, folder"), nameof(item));
            }
        }

        protected override string DoGetDisplayName()
        {
            var result = string.Empty;

            var oneDriveConnection = Destination.Connection as OneDriveConnection;

            // When the connection is not open, this returns an empty string without calling the
            // service; otherwise it returns the user's name from a user info request.
            if (oneDriveConnection.IsConnected)
            {
                var data = oneDriveConnection.Client.Execute(new Net.Tortevik.Client.OneDrive.Business.Interaction.OneDriveUserInfoRequest()).Data;
                result = data.Name;
            }

            return result;
        }

        /// <summary>
        /// The logger is looked up again on each access of this property.
        /// </summary>
        static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
