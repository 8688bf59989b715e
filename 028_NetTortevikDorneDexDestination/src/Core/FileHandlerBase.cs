/*
 * Shared, backend-independent layer of a remote file store client: each public operation logs to
 * NLog and to Destination.Logger, then passes a protected abstract Do* hook to
 * Destination.InvokeFunction or InvokeAction with a lambda that maps failures to a
 * DestinationException. Subclasses supply the path delimiters and the Do* primitives, and this
 * class adds argument checks, logging, error mapping and progress events around them. The
 * Destination and the current folder are the shared state, and the upload overloads without a
 * folder read the current folder. Static helpers combine and split paths, convert them to remote
 * form and turn wildcard masks into regular expressions. EnterWithSystemImpresonalization runs a
 * function under the application's root identity, optionally reopening the connection around it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Core.Upload;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Destination.Ext;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools.CheckSumm;
using Net.Tortevik.DorneDex.Tools.Files;
using Net.Tortevik.DorneDex.Tools.Security;
using Net.Tortevik.DorneDex.Tools.Task;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Every error lambda below returns an existing DestinationException unchanged, so a backend
    /// error keeps its own message id and text. Any other exception is wrapped with a
    /// SourceMessageId, a formatted message and the original exception as inner exception.
    /// </summary>
    public abstract class FileHandlerBase: IFileHandler
    {
        /// <summary>
        /// Backing field for Destination; it is written only through the property setter so that
        /// the drop and set hooks fire.
        /// </summary>
        private IDestination _destination;

        /// <summary>
        /// Stays null until CurrentFolder is assigned. The folder-less UploadFile overloads read
        /// it, and a null value makes the three-argument UploadFile throw ArgumentNullException.
        /// </summary>
        private IDestinationFolderInfo _currentFolder = null;

        /// <summary>
        /// Joins paths in Combine and ExtractFolderPath; it is always added to the split set even
        /// if PathDelimiters lacks it.
        /// </summary>
        protected abstract char DoGetDefaultPathDelimiter();

        /// <summary>
        /// Target separator that ToRemotePath writes in place of every other delimiter.
        /// </summary>
        protected abstract char DoGetRemotePathDelimiter();

        /// <summary>
        /// Set of characters that split paths in Combine, ExtractFolderPath, ExtractFileName and
        /// ToRemotePath.
        /// </summary>
        protected abstract char[] DoGetPathDelimiters();

        protected abstract IDestinationFolderInfo DoGetFolderByPath(string path);

        protected abstract IDestinationFolderInfo DoCreateFolderByPath(string path);

        protected abstract IDestinationFolderInfo DoGetFolder(string name);

        protected abstract IDestinationFolderInfo DoCreateFolder(string name);

        protected abstract IDestinationFolderInfo DoCreateRootFolderInfo();

        protected abstract IDestinationFileInfo DoGetFile(IDestinationFolderInfo folder, string fileName);

        protected abstract IDestinationFileInfo DoGetFileById(string outId);

        /// <summary>
        /// Called by the three-argument UploadFile after any existing remote file with the same
        /// name has been deleted. Its return value becomes the upload result.
        /// </summary>
        protected abstract IDestinationFileInfo DoUploadFile(IDestinationFolderInfo folder, LocalFileInfo fileInfo, string remoteFileName);

        protected abstract IDestinationFileInfo DoUploadFile(LocalFileInfo fileInfo, string remoteFileName);

        /// <summary>
        /// Receives the whole handler. An override can report progress through
        /// RaiseFileDownloadProgress.
        /// </summary>
        protected abstract void DoDownloadFile(FileDownloadHandler fileDownloadHandler);

        protected abstract void DoDeleteFile(IDestinationFileInfo file);

        /// <summary>
        /// The search hooks may return null; Search logs a count of 0 in that case and passes the
        /// null on.
        /// </summary>
        protected abstract IDestinationItemInfo[] DoSearch(IDestinationFolderInfo folder, string mask, DestinationItemType? itemType = null);

        protected abstract IDestinationItemInfo[] DoSearch(string mask, DestinationItemType? itemType = null);

        /// <summary>
        /// Assigning through the property runs DoSetDestination from the base constructor, before
        /// the subclass constructor body. An override of DoSetDestination therefore cannot rely on
        /// fields that the subclass constructor sets.
        /// </summary>
        protected FileHandlerBase(IDestination destination)
        {
            Log.Debug("{0}. Constructor.", nameof(FileHandlerBase));

            Destination = destination;
        }

        public IDestination Destination
        {
            get => _destination;
            // Assigning the same reference does nothing. Replacing a destination calls
            // DoDropDestination while _destination still holds the old one, then DoSetDestination
            // with the new one. Assigning null only drops the old one.
            private set
            {
                if (!ReferenceEquals(_destination, value))
                {
                    if (_destination != null)
                    {
                        DoDropDestination();
                    }

                    _destination = value;

                    if (_destination != null)
                    {
                        DoSetDestination(_destination);
                    }
                }
            }
        }

        protected virtual void DoSetDestination(IDestination destination)
        {
        }

        protected virtual void DoDropDestination()
        {
        }

        /// <summary>
        /// These three properties call their hooks on every access and cache nothing.
        /// </summary>
        public char DefaultPathDelimiter => DoGetDefaultPathDelimiter();

        public char RemotePathDelimiter => DoGetRemotePathDelimiter();

        public char[] PathDelimiters => DoGetPathDelimiters();

        public string Combine(string path1, string path2) => DoCombine(path1, path2);

        /// <summary>
        /// Empty segments are removed, so doubled and trailing separators vanish. With delimiters
        /// {'/','\\'}, path1 "\\a\\b\\" and path2 "/c/d.txt", the parts a, b, c, d.txt join to
        /// "a\\b\\c\\d.txt", and the leading delimiter of path1 makes it "\\a\\b\\c\\d.txt".
        /// </summary>
        public static string Combine(string path1, string path2, char[] allowedDelimiters, char pathDelimiter = '\\')
        {
            // Adds the output delimiter to the split set, so a path already written with it still
            // splits into segments.
            var delimiters = allowedDelimiters.Contains(pathDelimiter)
                ? allowedDelimiters
                : allowedDelimiters.Union(new[] { pathDelimiter }).ToArray();

            // A null path1 or path2 counts as empty and adds no segments.
            var pathParts = (path1 ?? string.Empty).Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();
            pathParts.AddRange((path2 ?? string.Empty).Split(delimiters, StringSplitOptions.RemoveEmptyEntries));

            var path = string.Join(pathDelimiter.ToString(CultureInfo.InvariantCulture), pathParts);
            // Only a leading delimiter of path1 is kept. A path2 that starts with a delimiter is
            // still appended after path1 and does not replace it.
            if (!string.IsNullOrEmpty(path1) && delimiters.Contains(path1[0]))
            {
                path = string.Concat(pathDelimiter, path);
            }

            return path;
        }

        protected virtual string DoCombine(string path1, string path2) => Combine(path1, path2, PathDelimiters, DefaultPathDelimiter);

        /// <summary>
        /// Splits without removing empty entries and drops the last segment. For "/a/b/c.txt" with
        /// {'/'} and '\\', the parts "", a, b, c.txt keep "", a, b, and the result is "\\a\\b". A
        /// name without any delimiter gives an empty string.
        /// </summary>
        public static string ExtractFolderPath(string path, char[] delimiters, char delimiter = '\\')
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            var delims = delimiters.Contains(delimiter)
                ? delimiters
                : delimiters.Union(new[] { delimiter }).ToArray();
            
            // An empty last segment from a trailing delimiter is what gets dropped, so "a/b/"
            // yields "a\\b".
            var pathParts = path.Split(delims);
            var parts = pathParts.Take(pathParts.Length - 1);
            return string.Join(delimiter.ToString(CultureInfo.InvariantCulture), parts);
        }

        public string ExtractFolderPath(string path) => ExtractFolderPath(path, PathDelimiters, DefaultPathDelimiter);

        public static string ExtractFileName(string path, char[] delimiters)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Returns the text after the last delimiter. "x\\y/f.txt" with {'/','\\'} gives
            // "f.txt", while a path ending in a delimiter gives an empty string.
            var fileName = path.Split(delimiters).LastOrDefault();
            return string.IsNullOrEmpty(fileName)
                ? fileName
                : fileName.Trim(delimiters);
        }

        public string ExtractFileName(string path) => ExtractFileName(path, PathDelimiters);

        /// <summary>
        /// Convert single path to remote path with specified defauls
        /// </summary>
        /// <param name="path">Local path</param>
        /// <param name="delimiters">Delimiters of local path</param>
        /// <param name="delimiter">Delimiter of remote path</param>
        /// <returns></returns>
        public static string ToRemotePath(string path, char[] delimiters, char delimiter = '/')
        {
            // Null or empty input returns an empty string without a leading delimiter.
            var result = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                var sb = new StringBuilder(path);
                // Replaces each other delimiter with the target one and leaves doubled separators
                // as they are. "dir\\sub\\f.txt" with {'\\','/'} and '/' becomes "dir/sub/f.txt",
                // and the check below prefixes "/" to give "/dir/sub/f.txt".
                foreach (var derimiter in delimiters.Where(p => p != delimiter))
                {
                    sb.Replace(derimiter, delimiter);
                }

                result = sb.ToString();
            }

            if (!string.IsNullOrEmpty(result) && result[0] != delimiter)
            {
                result = string.Concat(delimiter, result);
            }
                
            return result;
        }

        /// <summary>
        /// Convert single path to remote path with specified defauls
        /// </summary>
        /// <param name="path">Local path</param>
        /// <returns></returns>
        public virtual string ToRemotePath(string path)
        {
            var logger = Log;
            
            logger.Debug(@"{0}. Path: ""{1}""", nameof(ToRemotePath), path);

            // Uses RemotePathDelimiter, not DefaultPathDelimiter, as the target separator.
            var result = ToRemotePath(path, PathDelimiters, RemotePathDelimiter);

            logger.Debug(@"{0}. Return: ""{1}""", nameof(ToRemotePath), result);
            return result;
        }

        public IDestinationFolderInfo GetFolderByPath(string path)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. Path: ""{1}"".", nameof(GetFolderByPath), path);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_GetFolderByPath1), Parameters.Folder, path);

            // The path goes to DoGetFolderByPath inside InvokeFunction. A failure that is not
            // already a DestinationException is reported as FolderGetInfoError with the path in
            // the message.
            var folder = Destination.InvokeFunction(DoGetFolderByPath, path,
                x =>
                {
                    logger.Error(x, nameof(GetFolderByPath));
                    return x as DestinationException
                        ?? new DestinationException(
                            MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FolderGetInfoError, 1),
                            string.Format(Strings.Dst_FolderGetInfoError1, path),
                            x, true);
                }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(GetFolderByPath), folder);
            return folder;
        }

        public IDestinationFolderInfo CreateFolderByPath(string path)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. Path: ""{1}"".", nameof(CreateFolderByPath), path);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_CreateFolderByPath1), Parameters.Folder, path);

            // Same pattern as GetFolderByPath, but a failure is reported as FolderCreateError.
            var folder = Destination.InvokeFunction(DoCreateFolderByPath, path,
                x =>
                {
                    logger.Error(x, nameof(CreateFolderByPath));
                    return x as DestinationException
                        ?? new DestinationException(
                            MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FolderCreateError, 1),
                            string.Format(Strings.Dst_FolderCreateError1, path),
                            x, true);
                }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(CreateFolderByPath), folder);
            return folder;
        }

        public IDestinationFolderInfo GetFolder(string name)
        {
            var logger = Log;
            
            logger.Debug(@"{0}. Begin. Name: ""{1}"".", nameof(GetFolder), name);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_GetFolder1), Parameters.Folder, name);

            // The name is passed to DoGetFolder unchanged. Failures map to FolderGetInfoError with
            // the name as the message argument.
            var folder = Destination.InvokeFunction(DoGetFolder, name,
                x =>
                    {
                        logger.Error(x, nameof(GetFolder));
                        return x as DestinationException
                                 ?? new DestinationException(
                                     MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FolderGetInfoError, 1),
                                     string.Format(Strings.Dst_FolderGetInfoError1, name), 
                                     x, true);
                    }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(GetFolder), folder);
            return folder;
        }

        public IDestinationFolderInfo CreateFolder(string path)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. Name: ""{1}"".", nameof(CreateFolder), path);

            // The argument is passed to DoCreateFolder, which takes a folder name. Unlike the
            // other folder methods, this one writes no Destination.Logger entry.
            var folder = Destination.InvokeFunction(DoCreateFolder, path,
                x =>
                {
                    logger.Error(x, nameof(CreateFolder));
                    return x as DestinationException
                        ?? new DestinationException(
                            MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FolderCreateError, 1),
                            string.Format(Strings.Dst_FolderCreateError1, path),
                            x, true);
                }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(CreateFolder), folder);
            return folder;
        }

        public IDestinationFolderInfo CurrentFolder
        {
            get => GetCurrentFolder();
            set => SetCurrentFolder(value);
        }

        /// <summary>
        /// A null folder is accepted and clears the current folder without a log entry. For
        /// logging, Path is used when it is non-empty, otherwise Name, otherwise an empty string.
        /// </summary>
        private void SetCurrentFolder(IDestinationFolderInfo folder)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. Folder: ""{1}"".", nameof(SetCurrentFolder), folder);

            try
            {
                if (folder != null)
                {
                    var folderName = string.IsNullOrEmpty(folder.Path)
                        ? folder.Name
                        : folder.Path;

                    Destination.Logger.LogInfo(nameof(LogStrings.Dst_SetCurrentFolder1), Parameters.Folder, folderName ?? string.Empty);
                }

                // OnCurrentFolderChanged runs on every assignment, even when the same folder is
                // set again. If the hook throws, the field is already updated and the exception is
                // logged and rethrown.
                _currentFolder = folder;
                OnCurrentFolderChanged(_currentFolder);
            }
            catch (Exception x)
            {
                logger.Error(x);
                throw;
            }

            logger.Debug(@"{0}. Return.", nameof(SetCurrentFolder));
        }

        protected virtual void OnCurrentFolderChanged(IDestinationFolderInfo folder)
        {
        }

        private IDestinationFolderInfo GetCurrentFolder() => _currentFolder;

        /// <summary>
        /// Calls the hook directly, without InvokeFunction or error mapping, and does not change
        /// CurrentFolder.
        /// </summary>
        public IDestinationFolderInfo GetRootFolderInfo() => DoCreateRootFolderInfo();

        public IDestinationFileInfo GetFileById(string outId)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. FileId: ""{1}"".", nameof(GetFileById), outId);

            // No folder is known for a lookup by id, so an empty string takes the folder slot in
            // both the log entry and the error message.
            Destination.Logger.LogDebug(nameof(LogStrings.Dst_GetFile2), Parameters.RemoteFolder, string.Empty,
                                        Parameters.RemoteFile, outId);

            var file = Destination.InvokeFunction(DoGetFileById, outId,
                x =>
                    {
                        logger.Error(x, nameof(GetFileById));
                        return x as DestinationException
                                 ?? new DestinationException(
                                     MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileGetInfoError, 1),
                                     string.Format(Strings.Dst_FileGetInfoError2, outId, string.Empty), 
                                     x, true);
                    }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(GetFileById), file);
            return file;
        }
        public IDestinationFileInfo GetFile(IDestinationFolderInfo folder, string fileName)
        {
            // The null check comes before logging because folder.Path is read in the log calls.
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            var logger = Log;

            logger.Debug(@"{0}. Begin. Folder: ""{1}""; FileName: ""{2}"".", nameof(GetFile), folder.Path, fileName);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_GetFile2), Parameters.RemoteFolder, folder.Path,
                                        Parameters.RemoteFile, fileName);

            var file = Destination.InvokeFunction(DoGetFile, folder, fileName,
                x =>
                    {
                        logger.Error(x, nameof(GetFile));
                        return x as DestinationException
                                 ?? new DestinationException(
                                     MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileGetInfoError, 1),
                                     string.Format(Strings.Dst_FileGetInfoError2, fileName, folder.Path), 
                                     x, true);
                    }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(GetFile), file);
            return file;
        }

        /// <summary>
        /// Uses the local file name as the remote name and delegates to the three-argument
        /// overload. A failure is therefore logged at both levels before it is rethrown.
        /// </summary>
        public IDestinationFileInfo UploadFile(IDestinationFolderInfo folder, LocalFileInfo file)
        {
            var logger = Log;
            
            logger.Debug(@"{0}. Begin. RemoteFolder: ""{1}""; LocalFile: ""{2}"".", nameof(UploadFile), folder, file);

            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            IDestinationFileInfo uploadedFileInfo;
            try
            {
                uploadedFileInfo = UploadFile(folder, file, file.Name);
            }
            catch (Exception x)
            {
                logger.Error(x, nameof(UploadFile));
                throw;
            }

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(UploadFile), uploadedFileInfo);
            return uploadedFileInfo;
        }

        public IDestinationFileInfo UploadFile(LocalFileInfo file, string remoteFileName)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. File: ""{1}""; RemoteFileName: ""{2}"".", nameof(UploadFile), file, remoteFileName);

            IDestinationFileInfo uploadedFileInfo;
            try
            {
                // Uploads into CurrentFolder. If no folder has been set, the delegated call throws
                // ArgumentNullException for folder, which is logged here and rethrown.
                uploadedFileInfo = UploadFile(CurrentFolder, file, remoteFileName);
            }
            catch (Exception x)
            {
                logger.Error(x, nameof(UploadFile));
                throw;
            }

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(UploadFile), uploadedFileInfo);
            return uploadedFileInfo;
        }

        public IDestinationFileInfo UploadFile(IDestinationFolderInfo folder, LocalFileInfo file,
                                               string remoteFileName)
        {
            var logger = Log;

            logger.Debug(
                @"{0}. Begin. RemoteFolder: ""{1}""; LocalFile: ""{2}""; RemoteFileName: ""{3}"".",
                nameof(UploadFile), folder, file, remoteFileName);

            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // Checks run in this order: folder, file, then remote name. An empty name is rejected
            // as firmly as a null one.
            if (string.IsNullOrEmpty(remoteFileName))
            {
                throw new ArgumentException(string.Format(Strings.StringArgumentNullOrEmptyError1, nameof(remoteFileName)), nameof(remoteFileName));
            }

            Destination.Logger.LogInfo(nameof(LogStrings.Dst_UploadFile3), Parameters.File, file.Name,
                                       Parameters.RemoteFile, remoteFileName,
                                       Parameters.RemoteFolder, folder.Path);

            // The folder, the file and the name go in as lambda parameters, so InvokeFunction
            // supplies them on each call of the lambda.
            var uploadedFile = Destination
                .InvokeFunction(
                    (IDestinationFolderInfo localFolder, LocalFileInfo localFile, string currentFileName) =>
                    {
                        var l = Log;
                        
                        var fileInfo = DoGetFile(folder, currentFileName);
                        // An existing remote file is deleted before uploading, except when the
                        // target folder is a LocalFolderInfo whose combined path equals the source
                        // file's full path under a case-insensitive comparison. There the target
                        // is the source itself: folder "C:\\Data" with name "a.txt" matches source
                        // "c:\\data\\A.TXT", so the source is not deleted.
                        if (fileInfo != null &&
                            (!(localFolder is LocalFolderInfo) ||
                             !Path.Combine(localFolder.Path, currentFileName).Equals(localFile.FileInfo.FullName, 
                                 StringComparison.CurrentCultureIgnoreCase)))
                        {
                            l.Trace(@"{0}. The file aleredy exists. Delete the file: ""{1}"".", nameof(FileHandlerBase), fileInfo);

                            DoDeleteFile(fileInfo);
                        }

                        // Only the Start event at position 0 and the Finish event at the file
                        // length are raised here. Finish is skipped if DoUploadFile throws, and a
                        // subclass can raise intermediate positions itself.
                        RaiseFileUploadProgress(localFolder, localFile, 0, UploadStage.Start);

                        var uploadedFileInfo = DoUploadFile(localFolder, localFile, currentFileName);

                        RaiseFileUploadProgress(localFolder, localFile, localFile.Length, UploadStage.Finish);
                        return uploadedFileInfo;
                    }, folder, file, remoteFileName,
                    x =>
                        {
                            logger.Error(x, nameof(UploadFile));
                            return x as DestinationException
                                   ?? new DestinationException(
                                       MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileUploadError, 2),
                                       string.Format(Strings.Dst_UploadFileError1, file.FileInfo.FullName, folder.Name), 
                                       x, true);
                        }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(UploadFile), uploadedFile);
            return uploadedFile;
        }

        public IEnumerable<IDestinationFileInfo> UploadFiles(IDestinationFolderInfo folder, IEnumerable<LocalFileInfo> files)
        {
            return UploadFiles(folder, files, x => x.Name);
        }

        public IEnumerable<IDestinationFileInfo> UploadFiles(IDestinationFolderInfo folder, IEnumerable<LocalFileInfo> files, Func<LocalFileInfo, string> getRemoteFileName)
        {
            // ToArray uploads every file before returning. The first failure stops the loop and
            // propagates, so no results for the earlier files are returned, and an empty sequence
            // yields an empty array.
            return files
                .Select(fileInfo => UploadFile(folder, fileInfo, getRemoteFileName.Invoke(fileInfo))).ToArray();
        }

        public IDestinationFileInfo UploadFile(LocalFileInfo file)
        {
            // Uploads into CurrentFolder under the local file name.
            return UploadFile(file, file.Name);
        }

        public IEnumerable<IDestinationFileInfo> UploadFiles(IEnumerable<LocalFileInfo> files)
        {
            return UploadFiles(files, x => x.Name);
        }

        public IEnumerable<IDestinationFileInfo> UploadFiles(IEnumerable<LocalFileInfo> files, Func<LocalFileInfo, string> getRemoteFileName)
        {
            // Same eager behaviour as the folder overload, but every file goes to CurrentFolder.
            return files
                .Select(x => UploadFile(x, getRemoteFileName.Invoke(x))).ToArray();
        }

        public event EventHandler<FileUploadProgressEventArgs> FileUploadProgress;

        /// <summary>
        /// The null-conditional invoke makes raising a no-op when nobody subscribes.
        /// </summary>
        protected void RaiseFileUploadProgress(IDestinationFolderInfo remoteFolder, LocalFileInfo localFile, long position, UploadStage uploadStage)
        {
            FileUploadProgress?.Invoke(this, new FileUploadProgressEventArgs(remoteFolder, localFile, position, uploadStage));
        }

        public void DownloadFile(FileDownloadHandler fileDouwnloadHandler)
        {
            // The handler must carry remote file info because its Name is used in logging and in
            // error messages. A null value raises ArgumentNullException with "FileInfo" as the
            // parameter name.
            if (fileDouwnloadHandler.FileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileDouwnloadHandler.FileInfo), Strings.Dst_FileDownloadError);
            }

            var logger = Log;

            logger.Debug(
                @"{0}. Begin. LocalFolder: ""{1}""; RemoteFile: ""{2}"".",
                nameof(DownloadFile), fileDouwnloadHandler.LocalDestinationName, fileDouwnloadHandler.FileInfo.Name);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_DownloadFile2), Parameters.LocalFolder,
                                        fileDouwnloadHandler.LocalDestinationName,
                                        Parameters.File, fileDouwnloadHandler.FileInfo.Name);
            
            // DoDownloadFile returns nothing, so InvokeAction is used and failures map to
            // FileDownloadError with the remote name and the local target name.
            Destination.InvokeAction(
                DoDownloadFile, fileDouwnloadHandler,
                x =>
                    {
                        logger.Error(x, nameof(DownloadFile));
                        return x as DestinationException
                                 ?? new DestinationException(
                                     MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileDownloadError, 2),
                                     string.Format(Strings.Dst_FileDownloadError2, fileDouwnloadHandler.FileInfo.Name, fileDouwnloadHandler.LocalDestinationName),
                                     x, true);
                    }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return.", nameof(DownloadFile));
        }

        public event EventHandler<FileDownloadProgressEventArgs> FileDownloadProgress;

        protected void RaiseFileDownloadProgress(IDestinationFileInfo remoteFile, FileInfo localFile, long position)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // delegate, even if a handler unsubscribes in between.
            var progress = FileDownloadProgress;
            if (progress != null)
            {
                var args = new FileDownloadProgressEventArgs(remoteFile, localFile, position);

                progress(this, args);
            }
        }

        public void DeleteFile(IDestinationFileInfo file)
        {
            if (file == null)
            {
                // The null check comes first because file.Name is used in every later log entry
                // and in the error message.
                throw new ArgumentNullException(nameof(file), Strings.Dst_FileDeleteError);
            }

            var logger = Log;

            logger.Debug(@"{0}. Begin. RemoteFile: ""{1}"".", nameof(DeleteFile), file.Name);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_DeleteFile1), Parameters.File, file.Name);

            // Failures that are not already a DestinationException map to FileDeleteError with the
            // file name.
            Destination.InvokeAction(
                DoDeleteFile, file,
                x =>
                    {
                        logger.Error(x, nameof(DeleteFile));
                        return x as DestinationException
                                 ?? new DestinationException(
                                     MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileDeleteError, 1),
                                     string.Format(Strings.Dst_DeleteFileError1, file.Name), 
                                     x, true);
                    }, true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return.", nameof(DeleteFile));
        }

        public IDestinationItemInfo[] Search(IDestinationFolderInfo folder, string fileMask,
                                             DestinationItemType? itemType = null)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            var logger = Log;

            logger.Debug(@"{0}. Begin. Folder: ""{1}""; Mask: ""{2}""; ItemType: ""{3}"".", nameof(Search), folder, fileMask, itemType);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_FileSearch2), Parameters.Folder, folder.Name, Parameters.SearchMask, fileMask);

            // The optional itemType passes through as is; null leaves the filtering to the hook.
            var files = Destination.InvokeFunction(DoSearch, folder, fileMask, itemType,
                x =>
                    {
                        logger.Error(x, nameof(Search));
                        return x as DestinationException
                                 ?? new DestinationException(
                                     MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileSearchError, 1),
                                     string.Format(Strings.Dst_FileSearchError1, folder.Path, fileMask), 
                                     x, true);
                    }, true, Destination.Connection.IsWithAttempts);

            // A null result from the hook logs as 0 items and is still returned as null.
            logger.Debug(@"{0}. Return ""{1}"" items.", nameof(Search), files?.Length ?? 0);
            return files;
        }

        public IDestinationItemInfo[] Search(string fileMask, DestinationItemType? itemType = null)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. Mask: ""{1}""; ItemType: ""{2}"".", nameof(Search), fileMask, itemType);

            Destination.Logger.LogDebug(nameof(LogStrings.Dst_FileSearch1), Parameters.SearchMask, fileMask);

            // The folder-less search uses message variant 2 of FileSearchError, while the folder
            // search uses variant 1.
            var files = Destination.InvokeFunction(DoSearch, fileMask, itemType,
                x =>
                    {
                        logger.Error(x, nameof(Search));
                        return x as DestinationException
                                 ?? new DestinationException(
                                     MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileSearchError, 2),
                                     string.Format(Strings.Dst_FileSearchError0, fileMask), 
                                     x, true);
                    },true, Destination.Connection.IsWithAttempts);

            logger.Debug(@"{0}. Return ""{1}"" items.", nameof(Search), files?.Length ?? 0);
            return files;
        }

        /// <summary>
        /// An exception during verification becomes a FileVerifyError of variant 1. A non-empty
        /// mismatch message from the verifier becomes a variant-2 error in the result, which is
        /// marked successful only when the message is empty.
        /// </summary>
        public virtual IFileVerificationResult VerifyFile(FileInfoHash localFile, IDestinationFileInfo file,
                                                          IDestinationFolderInfo folder)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. LocalFile: ""{1}""; RemoteFile: ""{2}"".", nameof(VerifyFile), localFile.FileInfo.FullName, file.Name);
            
            Destination.Logger.LogInfo(nameof(LogStrings.Dst_VerifyFile2), Parameters.File, file.Name,
                                       Parameters.LocalFile, localFile.FileInfo.Name);

            // The cast gives the conditional a delegate type, and the other method group converts
            // to it. Without the cast, two method groups have no common type here.
            var fnVerify = IsSupportedMd5CheckSum
                ? (Func<FileInfoHash, IDestinationFileInfo, IDestinationFolderInfo, string>)DoVerifyFileAsMd5
                : DoVerifyFile;

            var errorMessage = Destination.InvokeFunction(fnVerify, localFile, file, folder,
                x =>
                    {
                        logger.Error(x, nameof(VerifyFile));
                        return
                            x as DestinationException ??
                            new DestinationException(
                                MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileVerifyError, 1),
                                string.Format(Strings.Dst_FileVerifyError1, file.Name),
                                x, true);
                    }, true, Destination.Connection.IsWithAttempts);

            // An empty or null message means the files match, so the result carries no error.
            var error = string.IsNullOrEmpty(errorMessage)
                ? null
                : new DestinationException(MessageResource.CreateEmptyDestinationExceptionInfo(DestinationTypeId, SourceMessageId.FileVerifyError, 2), errorMessage, true);

            var result = new FileVerificationResult(localFile.FileInfo, file, string.IsNullOrEmpty(errorMessage), error);

            logger.Debug(@"{0}. Return: ""{1}"".", nameof(VerifyFile), result);
            return result;
        }

        public IEnumerable<IFileVerificationResult> VerifyFiles(IEnumerable<Tuple<FileInfo, IDestinationFileInfo, IDestinationFolderInfo>> files)
        {
            // Select is lazy, unlike UploadFiles, so nothing is verified until the result is
            // enumerated. Each enumeration verifies again and builds a new FileInfoHash per tuple.
            return files
                .Select(tuple => VerifyFile(new FileInfoHash(tuple.Item1), tuple.Item2, tuple.Item3));
        }

        public string GetDisplayName() => DoGetDisplayName();

        /// <summary>
        /// An empty string is the default for handlers that do not override it.
        /// </summary>
        protected virtual string DoGetDisplayName() => string.Empty;

        /// <summary>
        /// Compares only lengths. A remote length of 1024 against a local 1000 returns
        /// Dst_FilesSizeNotEqualsError4 formatted with both names and both sizes, while equal
        /// lengths return an empty string.
        /// </summary>
        protected virtual string DoVerifyFile(FileInfoHash localFile, IDestinationFileInfo file, IDestinationFolderInfo folder)
        {
            var localSize = FileUtil.ReadFileLength(localFile.FileInfo);

            return file.Length == localSize
                ? string.Empty
                : string.Format(Strings.Dst_FilesSizeNotEqualsError4, file.Name, file.Length, localFile.FileInfo.Name, localSize);
        }

        /// <summary>
        /// A subclass that returns true here should also override DoVerifyFileAsMd5, because the
        /// base version reports every file as matching.
        /// </summary>
        protected virtual bool IsSupportedMd5CheckSum => false;

        protected virtual string DoVerifyFileAsMd5(FileInfoHash localFile, IDestinationFileInfo destinationFileInfo, IDestinationFolderInfo folder)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns false with rf set to default when root impersonation is already active or no
        /// root identity is configured. In those cases func is not called. When func throws, the
        /// cleanup below runs and the exception propagates.
        /// </summary>
        protected bool EnterWithSystemImpresonalization<TResult>(Func<object[], TResult> func, out TResult rf, bool reconnect, params object[] args)
        {
            var logger = Log;

            logger.Debug(@"{0}. Begin. Reconnect: ""{1}"".", nameof(EnterWithSystemImpresonalization), reconnect);

            bool success;
            if (TaskTools.IsSystemImpersonalization(null))
            {
                logger.Debug("{0}. It's already running as root.");

                rf = default(TResult);
                success = false;
            }
            else
            {
                var identity = ApplicationContext.RootIdentity;
                if (identity == null)
                {
                    logger.Warn("{0}. The application root identity is not set.", nameof(EnterWithSystemImpresonalization));

                    rf = default(TResult);
                    success = false;
                }
                else
                {
                    // The destination log level is lowered to Error for the whole impersonated
                    // call. The saved level is restored in the innermost finally, even if
                    // reopening the connection throws.
                    var level = Destination.Logger.Level;
                    Destination.Logger.Level = Severity.Error;
                    var connection = Destination.Connection;
                    var isConnected = connection.IsConnected;
                    // With reconnect set, the user connection is closed so that the connection can
                    // be reopened under the root identity.
                    if (reconnect && isConnected)
                    {
                        logger.Debug("{0}. Close the destination connection with user identity.", nameof(EnterWithSystemImpresonalization));
                        connection.Close();
                    }

                    try
                    {
                        logger.Debug("{0}. Impresonate as root identity.", nameof(EnterWithSystemImpresonalization));

                        using (identity.Impersonate())
                        {
                            logger.Debug("{0}. Open the destination connection with root identity.", nameof(EnterWithSystemImpresonalization));
                            if (reconnect)
                            {
                                // The connection is opened inside the impersonation scope so that
                                // it is made with the root identity.
                                connection.Open(true, true);
                            }

                            try
                            {
                                rf = func(args);
                            }
                            finally
                            {
                                logger.Debug("{0}. Close the destination connection with root identity.", nameof(EnterWithSystemImpresonalization));
                                // The root connection is closed before the impersonation ends,
                                // whether func succeeded or threw.
                                if (reconnect)
                                {
                                    connection.Close();
                                }
                            }
                        }
                    }
                    finally
                    {
                        try
                        {
                            // The user connection is reopened only if it was open on entry. With
                            // reconnect set and no open connection, the method ends with the
                            // connection closed.
                            if (reconnect && isConnected)
                            {
                                logger.Debug("{0}. Open the destination connection with user identity.", nameof(EnterWithSystemImpresonalization));
                                connection.Open(true, true);
                            }
                        }
                        finally
                        {
                            Destination.Logger.Level = level;
                        }
                    }
                    
                    success = true;
                }
            }

            logger.Debug(@"{0}. Return: ""{1}"". FunctionResult: ""{2}"".", nameof(EnterWithSystemImpresonalization), success, rf);
            return success;
        }

        /// <summary>
        /// Read from the configuration on each use. It tags every DestinationException info this
        /// class creates.
        /// </summary>
        private short DestinationTypeId => Destination.Configuration.DestinationTypeId;

        public static Regex GetFileMaskExpression(string sFileMask)
        {
            // Преобразуем шаблон в регулярное выражение
            var regString = "^" + Regex.Escape(sFileMask)
                .Replace(@"\*", ".*")
                .Replace(@"\?", ".")
                + "$";

            // Each "*" becomes ".*" and each "?" becomes "." after escaping, and runs of ".*"
            // collapse into one. "*.txt" gives "^.*\\.txt$", and "a**b" gives "a.*.*b", which
            // collapses to "^a.*b$". No RegexOptions are passed, so matching is case-sensitive.
            return new Regex(Regex.Replace(regString, @"(\.\*){2,}", @".*"));
        }

        /// <summary>
        /// A logger is fetched on each access, so the methods store it in a local variable once per
        /// call.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
