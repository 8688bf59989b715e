using System;
using System.Collections.Generic;
using System.IO;
using Net.Tortevik.DorneDex.Tools.CheckSumm;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// File operations on one destination: folders, upload, download, search, delete and the check
    /// of uploaded files. Paths use the destination's own delimiters.
    /// </summary>
    public interface IFileHandler
    {
        IDestination Destination { get; }

        char DefaultPathDelimiter { get; }

        char RemotePathDelimiter { get; }

        /// <summary>
        /// Every character accepted as a separator in incoming paths; the FTP handler takes both
        /// '/' and '\'.
        /// </summary>
        char[] PathDelimiters { get; }

        string Combine(string path1, string path2);

        string ExtractFolderPath(string path);

        string ExtractFileName(string path);

        string ToRemotePath(string path);

        IDestinationFolderInfo GetFolderByPath(string path);

        IDestinationFolderInfo CreateFolderByPath(string path);

        IDestinationFolderInfo GetFolder(string name);

        IDestinationFolderInfo CreateFolder(string path);

        /// <summary>
        /// The folder relative names and uploads without a folder refer to; set by opening the
        /// connection, cleared by closing it.
        /// </summary>
        IDestinationFolderInfo CurrentFolder { get; set; }

        IDestinationFolderInfo GetRootFolderInfo();

        /// <summary>
        /// Not every destination has ids: the FTP handler throws NotSupportedException here.
        /// </summary>
        IDestinationFileInfo GetFileById(string outId);

        IDestinationFileInfo GetFile(IDestinationFolderInfo folder, string fileName);

        IDestinationFileInfo UploadFile(IDestinationFolderInfo folder, LocalFileInfo file);

        IDestinationFileInfo UploadFile(LocalFileInfo file, string remoteFileName);

        IDestinationFileInfo UploadFile(IDestinationFolderInfo folder, LocalFileInfo file, string remoteFileName);

        IDestinationFileInfo UploadFile(LocalFileInfo file);

        IEnumerable<IDestinationFileInfo> UploadFiles(IDestinationFolderInfo folder, IEnumerable<LocalFileInfo> files);

        IEnumerable<IDestinationFileInfo> UploadFiles(IDestinationFolderInfo folder, IEnumerable<LocalFileInfo> files, Func<LocalFileInfo, string> getRemoteFileName);

        IEnumerable<IDestinationFileInfo> UploadFiles(IEnumerable<LocalFileInfo> files);

        IEnumerable<IDestinationFileInfo> UploadFiles(IEnumerable<LocalFileInfo> files, Func<LocalFileInfo, string> getRemoteFileName);

        event EventHandler<FileUploadProgressEventArgs> FileUploadProgress;

        /// <summary>
        /// The handler names the file to fetch and takes its data as it arrives.
        /// </summary>
        void DownloadFile(FileDownloadHandler fileDouwnloadHandler);

        event EventHandler<FileDownloadProgressEventArgs> FileDownloadProgress;

        void DeleteFile(IDestinationFileInfo file);

        /// <summary>
        /// Item names are matched against fileMask; a null itemType returns files and folders
        /// alike.
        /// </summary>
        IDestinationItemInfo[] Search(IDestinationFolderInfo folder, string fileMask, DestinationItemType? itemType = null);

        /// <summary>
        /// Searches CurrentFolder.
        /// </summary>
        IDestinationItemInfo[] Search(string fileMask, DestinationItemType? itemType = null);

        IFileVerificationResult VerifyFile(FileInfoHash localFile, IDestinationFileInfo file, IDestinationFolderInfo folder);

        IEnumerable<IFileVerificationResult> VerifyFiles(IEnumerable<Tuple<FileInfo, IDestinationFileInfo, IDestinationFolderInfo>> files);

        string GetDisplayName();
    }
}
