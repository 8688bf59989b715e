/*
 * Carries out the destination file operations of FileHandlerBase for a OneDrive4Business
 * connection: folder lookup and creation, file lookup, upload, download, delete and recursive
 * search. Every operation casts Destination.Connection to OneDrive4BusinessConnection and passes
 * its Client either to OneDrive4BusinessHelper or to Execute with a request object. Path-based
 * calls split the path on PathDelimiters and start from the connection's RootFolderInfo.
 * Name-based calls and the overloads that take no folder work against CurrentFolder, which the
 * base class holds. Upload and download stop early once the job context reports a
 * ProcessCloseCode, and upload progress is forwarded through RaiseFileUploadProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.OneDrive4Business.Business.Interaction;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Business;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.Live
{
    public class OneDrive4BusinessFileHandler : FileHandlerBase
    {
        /// <summary>
        /// Index 0, the backslash, is returned as the default delimiter and index 1, the slash, as
        /// the remote one. The whole array is returned as the set of delimiters.
        /// </summary>
        internal static readonly char[] PathSeparators = { '\\', '/' };

        /// <summary>
        /// A fresh lookup is made on each access, so every method copies the logger into a local
        /// once per call.
        /// </summary>
        private static NLog.Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }


        public OneDrive4BusinessFileHandler(IDestination destination) : base(destination)
        {
        }


        /// <summary>
        /// Looks a file up by its service id through the connection's client. Unlike the other
        /// operations, there is no catch here, so a failure propagates without an error log from
        /// this method.
        /// </summary>
        protected override IDestinationFileInfo DoGetFileById(string outId)
        {
            var log = Log;

            log.Debug("{0}. Begin. OutId: \"{1}\".", nameof(DoGetFileById), outId);

            var result = OneDrive4BusinessHelper.GetFileById((Destination.Connection as OneDrive4BusinessConnection).Client, outId);

            log.Debug("{0}. Return: \"{1}\".", nameof(DoGetFileById), result);

            return result;
        }


        protected override char DoGetDefaultPathDelimiter()
        {
            return PathSeparators[0];
        }


        protected override char DoGetRemotePathDelimiter()
        {
            return PathSeparators[1];
        }


        protected override char[] DoGetPathDelimiters()
        {
            return PathSeparators;
        }
       

        /// <summary>
        /// Resolves an absolute path from the connection root, not from CurrentFolder.
        /// RemoveEmptyEntries drops leading, trailing and doubled separators: with slash among
        /// PathDelimiters, "/docs//old/" reaches the helper as "docs", "old", and an empty path
        /// becomes an empty array.
        /// </summary>
        protected override IDestinationFolderInfo DoGetFolderByPath(string path)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoGetFolderByPath), path);

            IDestinationFolderInfo destinationFolderInfo;
            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;

                destinationFolderInfo = OneDrive4BusinessHelper.GetFolder(connection.Client, connection.RootFolderInfo, 
                    path.Split(PathDelimiters, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoGetFolderByPath));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolderByPath), destinationFolderInfo);

            return destinationFolderInfo;
        }


        /// <summary>
        /// Splits the path the same way as DoGetFolderByPath and also starts at the connection
        /// root, passing true as the helper's last argument.
        /// </summary>
        protected override IDestinationFolderInfo DoCreateFolderByPath(string path)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Path: \"{1}\".", nameof(DoCreateFolderByPath), path);

            IDestinationFolderInfo destinationFolderInfo;
            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;

                destinationFolderInfo = OneDrive4BusinessHelper.CreateFolder(connection.Client, connection.RootFolderInfo,
                    path.Split(PathDelimiters, StringSplitOptions.RemoveEmptyEntries), true);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoCreateFolderByPath));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolderByPath), destinationFolderInfo);

            return destinationFolderInfo;
        }


        /// <summary>
        /// Takes a single name under CurrentFolder, not a path. The name is not split, so a name
        /// containing a separator reaches the helper whole.
        /// </summary>
        protected override IDestinationFolderInfo DoGetFolder(string name)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoGetFolder), name);

            IDestinationFolderInfo destinationFolderInfo;
            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;
                // If CurrentFolder is another folder type, the as cast yields null and the helper
                // receives null.
                var currentFolder = CurrentFolder as OneDrive4BusinessFolderInfo;

                destinationFolderInfo = OneDrive4BusinessHelper.GetFolder(connection.Client, currentFolder, name);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoGetFolder));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoGetFolder), destinationFolderInfo);

            return destinationFolderInfo;
        }


        /// <summary>
        /// Creates one folder named name directly under CurrentFolder. DoCreateFolderByPath, by
        /// contrast, walks a whole path from the root.
        /// </summary>
        protected override IDestinationFolderInfo DoCreateFolder(string name)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Name: \"{1}\".", nameof(DoCreateFolder), name);

            IDestinationFolderInfo destinationFolderInfo;
            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;
                var currentFolder = CurrentFolder as OneDrive4BusinessFolderInfo;

                destinationFolderInfo = OneDrive4BusinessHelper.CreateFolder(connection.Client, currentFolder, name);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoCreateFolder));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoCreateFolder), destinationFolderInfo);

            return destinationFolderInfo;
        }


        /// <summary>
        /// Asks the service for the root folder directly rather than reusing the connection's
        /// RootFolderInfo, which the path methods start from.
        /// </summary>
        protected override IDestinationFolderInfo DoCreateRootFolderInfo()
        {
            var logger = Log;

            logger.Debug("{0}. Begin.", nameof(DoCreateRootFolderInfo));

            IDestinationFolderInfo destinationFolderInfo;
            try
            {
                destinationFolderInfo = OneDrive4BusinessHelper.GetRootFolder((Destination.Connection as OneDrive4BusinessConnection).Client);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoCreateRootFolderInfo));
                throw;
            }

            logger.Debug("{0}. Result: \"{1}\".", nameof(DoCreateRootFolderInfo), destinationFolderInfo);

            return destinationFolderInfo;
        }


        /// <summary>
        /// folder must not be null. Its Path is read for the log line before the try block, so a
        /// null folder throws outside the catch and gets no error log here.
        /// </summary>
        protected override IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName)
        {
            var logger = Log;

            logger.Debug("{0}. Begin. Folder: \"{1}\"; FileName: \"{2}\".", nameof(DoGetFile), folder.Path, fileName);

            IDestinationFileInfo destinationFileInfo;
            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;
                var driveFolderInfo = folder as OneDrive4BusinessFolderInfo;

                destinationFileInfo = OneDrive4BusinessHelper.GetFile(connection.Client, driveFolderInfo, fileName);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoGetFile));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoGetFile), destinationFileInfo);

            return destinationFileInfo;
        }


        /// <summary>
        /// Thin wrapper over UploadFileImpl. On failure the exception is logged there and again
        /// here before it is rethrown.
        /// </summary>
        protected override IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. RemoteFolder: \"{1}\"; LocalFile: \"{2}\"; RemoteFileName: \"{3}\".",
                nameof(DoUploadFile), folder, fileInfo.FileInfo.FullName, remoteFileName);

            IDestinationFileInfo result;
            try
            {
                result = UploadFileImpl(folder, fileInfo, remoteFileName);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoUploadFile));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);

            return result;
        }


        /// <summary>
        /// Streams the local file into the target folder, addressed by the folder's service id, and
        /// wraps the item data the service returns as the resulting file info.
        /// </summary>
        private IDestinationFileInfo UploadFileImpl(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName)
        {
            var log = Log;

            log.Debug("{0}. Begin. RemoteFolder: \"{1}\"; LocalFile: \"{2}\"; RemoteFileName: \"{3}\".",
                nameof(UploadFileImpl), folder.Path, fileInfo.FileInfo.FullName, remoteFileName);

            IDestinationFileInfo destinationInfo;

            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;
                var driveFolderInfo = folder as OneDrive4BusinessFolderInfo;

                // The job context is captured once, so the cancellation check below reads the same
                // context for the whole upload. A null context never signals cancellation.
                var jobContext = Destination.JobContext;

                // FileShare.Read lets other readers open the file during the upload but keeps
                // writers out. The using block closes the stream whether Execute returns or
                // throws.
                using (var stream = File.Open(fileInfo.FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    var request = new DriveFileUploadRequest(driveFolderInfo.ServiceFolderInfo.Id, remoteFileName, stream)
                    {
                        CancellationPending = () => jobContext?.ProcessCloseCode != null
                    };

                    // Each progress event reports the stream position reached, always with the
                    // Uploading stage. Nothing in this method raises any other stage.
                    request.UploadProgress += (sender, args) => RaiseFileUploadProgress(folder, fileInfo, args.Position, UploadStage.Uploading);

                    // Execute runs synchronously inside the using block, so the stream stays open
                    // until the transfer has finished.
                    destinationInfo = new OneDrive4BusinessFileInfo(connection.Client.Execute(request).Data);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(UploadFileImpl));
                throw;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(UploadFileImpl), destinationInfo);

            return destinationInfo;
        }


        /// <summary>
        /// Uploads into CurrentFolder by delegating to the folder overload. A failure is therefore
        /// logged at three levels: UploadFileImpl, the folder overload and this method.
        /// </summary>
        protected override IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. LocalFile: \"{1}\"; RemoteFileName: \"{2}\".", nameof(DoUploadFile), fileInfo.FileInfo.FullName, remoteFileName);

            IDestinationFileInfo result;
            try
            {
                result = DoUploadFile(CurrentFolder, fileInfo, remoteFileName);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoUploadFile));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoUploadFile), result);

            return result;
        }


        /// <summary>
        /// The download handler itself is passed to the request, so the data goes to the handler.
        /// This method only issues the request, ties cancellation to the job context as the upload
        /// does, and logs the response.
        /// </summary>
        protected override void DoDownloadFile(FileDownloadHandler fileDownloadHandler)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. LocalFolder: \"{1}\"; RemoteFile: \"{2}\".", nameof(DoDownloadFile), fileDownloadHandler.LocalDestinationName, fileDownloadHandler.FileInfo.Name);

            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;
                // If FileInfo is not a OneDrive4BusinessFileInfo, the cast yields null and reading
                // ServiceFileInfo throws NullReferenceException, which is logged and rethrown.
                var oneDriveFileInfo = fileDownloadHandler.FileInfo as OneDrive4BusinessFileInfo;

                var jobContext = Destination.JobContext;

                var request = new DriveFileDownloadRequest(oneDriveFileInfo.ServiceFileInfo.Id, fileDownloadHandler)
                {
                    CancellationPending = () => jobContext?.ProcessCloseCode != null
                };

                var response = connection.Client.Execute(request);

                logger.Debug("{0}.Response: \"{1}\".", nameof(DoDownloadFile), response);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoDownloadFile));
                throw;
            }

            logger.Debug("{0}. Return.", nameof(DoDownloadFile));
        }


        /// <summary>
        /// Deletes the item by its service id. The response is only logged; nothing here inspects
        /// it for success.
        /// </summary>
        protected override void DoDeleteFile(IDestinationFileInfo file)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. File: \"{1}\".", nameof(DoDeleteFile), file);

            try
            {
                var connection = Destination.Connection as OneDrive4BusinessConnection;

                var driveFileInfo = file as OneDrive4BusinessFileInfo;

                var request = new DriveItemDeleteRequest(driveFileInfo.ServiceFileInfo.Id);

                var response = connection.Client.Execute(request);

                logger.Debug("{0}. Response: \"{1}\".", nameof(DoDeleteFile), response);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoDeleteFile));
                throw;
            }

            logger.Debug("{0}. Return.", nameof(DoDeleteFile));
        }


        /// <summary>
        /// Lists the folder's direct children through the helper, using a predicate that matches
        /// each Name against the mask expression. Only folders that pass the predicate are recursed
        /// into, with the same mask and item type. The result is flat: matches from every depth are
        /// returned in one array.
        /// </summary>
        protected override IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null)
        {
            var logger = Log;
            Log.Debug("{0}. Begin. Folder: \"{1}\"; Mask: \"{2}\"; ItemType: \"{3}\".", nameof(DoSearch), folder.Path, mask, itemType);

            IDestinationItemInfo[] result;
            try
            {
                var items = new List<IDestinationItemInfo>();

                var connection = Destination.Connection as OneDrive4BusinessConnection;
                var currentFolder = folder as OneDrive4BusinessFolderInfo;

                string itemTypeString;
                // A null item type maps to an empty string and is treated as any file or folder.
                switch (itemType) {
                    case DestinationItemType.File:
                        itemTypeString = "file";
                        break;
                    case DestinationItemType.Folder:
                        itemTypeString = "folder";
                        break;
                    default:
                        itemTypeString = String.Empty;
                        break;
                }

                // The mask is turned into an expression once per level, and the predicate below
                // calls IsMatch on each item's name.
                var expression = GetFileMaskExpression(mask);
                // If folder is not a OneDrive4BusinessFolderInfo, currentFolder is null and this
                // line throws, which is logged and rethrown.
                var folderId = currentFolder.ServiceFolderInfo.Id;
                var folderItems = OneDrive4BusinessHelper.GetFiles(connection.Client, folderId, info => expression.IsMatch(info.Name));

                foreach (var item in folderItems)
                {
                    // Every folder item is recursed into, and added to the result itself when the
                    // item type allows it. Results from
                    // deeper levels are merged with Union, which drops items the item type's
                    // equality treats as duplicates.
                    if (item.Type.Equals("folder"))
                    {
                        // Recursion into sub folder
                        items = items.Union(DoSearch(new OneDrive4BusinessFolderInfo(item, currentFolder), mask, itemType)).ToList();
                    }
                    // Example: with itemType Folder, itemTypeString is "folder", so a folder item
                    // is both recursed into and added, while a file item is skipped. With a null
                    // itemType, only items typed "file" or "folder" pass, so any other type never
                    // reaches the exception in CreateDestinationItemInfo.
                    if (itemType == null ? (item.Type.Equals("file") || item.Type.Equals("folder")) : item.Type.Equals(itemTypeString))
                    {
                        // Only items whose type string equals the requested one, or any file or
                        // folder when none is requested, are added here,
                        // built from the folder being searched as their parent.
                        items.Add(CreateDestinationItemInfo(item, currentFolder));
                    }
                }

                // Because the recursion runs before the Add, a folder's subtree matches come
                // before the folder itself in the array. Union keeps the existing items first and
                // then appends the new ones.
                result = items.ToArray();
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoSearch));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoSearch), result);

            return result;
        }


        /// <summary>
        /// Searches downward from CurrentFolder by delegating to the folder overload with the same
        /// mask and item type.
        /// </summary>
        protected override IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Mask: \"{1}\"; ItemType: \"{2}\".", nameof(DoSearch), mask, itemType);

            IDestinationItemInfo[] result;
            try
            {
                result = DoSearch(CurrentFolder, mask, itemType);
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(DoSearch));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoSearch), result);

            return result;
        }


        /// <summary>
        /// Maps a service item to a file or folder info according to its Type string; folders keep
        /// parentFolder as their parent. Any other type throws ArgumentException, whose formatted
        /// message names the bad type and the allowed "file, folder".
        /// </summary>
        private static IDestinationItemInfo CreateDestinationItemInfo(DriveFileItemInfo item, OneDrive4BusinessFolderInfo parentFolder)
        {
            IDestinationItemInfo result;
            switch (item.Type)
            {
                case "file":
                    result = new OneDrive4BusinessFileInfo(item);
                    break;
                case "folder":
                    result = new OneDrive4BusinessFolderInfo(item, parentFolder);
                    break;
                default:
                    throw new ArgumentException(string.Format(Strings.Dst_IncorrectItemTypeError2, item.Type, "file, folder"), nameof(item));
            }

            return result;
        }
    }
}
