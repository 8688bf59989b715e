/*
 * String constants for destination and cleanup log entries: action types with Dst_ or Cln_
 * prefixes and parameter keys, shaped for the actionType and key string arguments of ILogger. The
 * logged value, not the constant name, is what appears in records, and the two do not always
 * match, so log searches must use the value. As consts, values are copied into callers at build
 * time, so a change takes effect there only after a rebuild.
 */
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Log.Records
{
    public static class DestinationRecords
    {
        #region Const

        /// <summary>
        /// Several action types come in versions differing only in the trailing digit, which is
        /// part of the logged string, so each version is a separate action type to anything
        /// matching on the value.
        /// </summary>
        public const string ActionTypeAttemptFailed1 = "Dst_AttemptFailed1";
        
        public const string ActionTypeNewAttempt = "Dst_NewAttempt";

        public const string ActionTypeSendFilesToDestination3 = "Dst_SendFilesToDestination3";

        public const string ActionTypeSendFilesToDestinationProgress = "Dst_SendFilesToDestinationProgress";

        public const string ActionTypeUploadIndexFile = "Dst_UploadIndexFile";

        public const string ActionTypeSendToDestinationError3 = "Dst_SendToDestinationError3";

        public const string ActionTypeOpenConnection2 = "Dst_OpenConnection2";

        public const string ActionTypeCloseConnection2 = "Dst_CloseConnection2";

        public const string ActionTypeReopenConnection2 = "Dst_ReopenConnection2";

        #endregion

        #region Cln

        /// <summary>
        /// The cleanup group uses the Cln_ prefix in its values, except the founded-files entry
        /// below, whose value starts with Dst_.
        /// </summary>
        public const string ActionTypeCleanupJob1 = "Cln_CleanupJob1";

        public const string ActionTypeCleanupDestination2 = "Cln_CleanupDestination2";

        public const string ActionTypeCleanupDestination4 = "Cln_CleanupDestination4";

        public const string ActionTypeCleanupPercent1  ="Cln_CleanupPercent1";

        /// <summary>
        /// This and the two Result entries below drop the word Cleanup from their values, while the
        /// cleanup entries above keep it.
        /// </summary>
        public const string ActionTypeCleanupSelectResult3 = "Cln_SelectResult3";

        public const string ActionTypeCleanupResult3 = "Cln_Result3";

        public const string ActionTypeCleanupResult1 = "Cln_Result1";

        /// <summary>
        /// Declared among cleanup entries but logged as Dst_FoundedFiles1, without the CountResult
        /// part of its name.
        /// </summary>
        public const string ActionTypeFoundedFilesCountResult1 = "Dst_FoundedFiles1";

        public const string ActionTypeCleanupDeleteFile3 = "Cln_DeleteFile3";
        
        public const string ActionTypeCleanupDeleteFile4 = "Cln_DeleteFile4";

        /// <summary>
        /// These two have no trailing digit, unlike most entries in this group.
        /// </summary>
        public const string ActionTypeFileNotFound = "Cln_FileNotFound";

        public const string ActionTypeFolderNotFound = "Cln_FolderNotFound";

        public const string ActionTypeJobCleanupError2 = "Cln_JobCleanupError2";

        public const string ActionTypeDestinationCleanupError3 = "Cln_DestinationCleanupError3";

        public const string ActionTypeDestinationCleanupConfirmWarning3 = "Cln_DestinationCleanupConfirmWarning3";

        #endregion

        #region Folders

        /// <summary>
        /// Folder action types all use the Dst_ prefix and a trailing 1, including CleanupFolder1,
        /// which is not Cln_.
        /// </summary>
        public const string ActionTypeGetFolder1 = "Dst_GetFolder1";

        public const string ActionTypeGetFolderByPath1 = "Dst_GetFolderByPath1";

        public const string ActionTypeCreateFolder1 = "Dst_CreateFolder1";

        public const string ActionTypeCreateFolderByPath1 = "Dst_CreateFolderByPath1";
        
        public const string ActionTypeSetCurrentFolder1 = "Dst_SetCurrentFolder1";

        public const string ActionTypeCleanupFolder1 = "Dst_CleanupFolder1";

        #endregion

        #region Files

        public const string ActionTypeGetFile2 = "Dst_GetFile2";

        public const string ActionTypeUploadFile3 = "Dst_UploadFile3";

        public const string ActionTypeUploadFile2 = "Dst_UploadFile2";

        public const string ActionTypeAbortUploadFile1 = "Dst_AbortUploadFile1";

        public const string ActionTypeAbortUploadFileError2 = "Dst_AbortUploadFileError2";

        public const string ActionTypeUploadFileError2 = "Dst_UploadFileError2";

        public const string ActionTypeDownloadFileError2 = "Dst_DownloadFileError2";

        public const string ActionTypeDownloadFile2 = "Dst_DownloadFile2";

        public const string ActionTypeDeleteFile1 = "Dst_DeleteFile1";

        public const string ActionTypeFileSearch2 = "Dst_FileSearch2";

        public const string ActionTypeFileSearch1 = "Dst_FileSearch1";

        public const string ActionTypeVerifyFile2 = "Dst_VerifyFile2";

        /// <summary>
        /// Logged as Dst_FailedValidateMd5, without File, and without a trailing digit.
        /// </summary>
        public const string ActionTypeFailedValidateFileMd5 = "Dst_FailedValidateMd5";
        
        public const string ActionTypeGetFileLength2 = "Dst_GetFileLength2";

        public const string ActionTypePrintFileLength3 = "Dst_PrintFileLength3";

        public const string ActionTypeUploadingFileRest3 = "Dst_UploadingFileRest3";

        /// <summary>
        /// Logged as Dst_NoBytesUploaded2, without the Error part of its name.
        /// </summary>
        public const string ActionTypeNoBytesUploadedError2 = "Dst_NoBytesUploaded2";

        public const string ActionTypeFileSearchError2 = "Dst_FileSearchError2";

        #endregion

        #region Keys

        /// <summary>
        /// Same Error value as ArchiverRecords.ParameterKeyErrorMessage, so archiver and
        /// destination entries share that key.
        /// </summary>
        public const string ParameterKeyErrorMessage = "Error";
        public const string ParameterKeyConfigurationName = "Configuration";
        public const string ParameterKeyDestinationName = "Destination";
        public const string ParameterKeyFolder = "Folder";
        public const string ParameterKeyFile = "File";
        /// <summary>
        /// Local and remote variants exist for both folder and file, beside the plain Folder and
        /// File keys above.
        /// </summary>
        public const string ParameterKeyLocalFolder = "LocalFolder";
        public const string ParameterKeyLocalFile = "LocalFile";
        public const string ParameterKeyRemoteFolder = "RemoteFolder";
        public const string ParameterKeyRemoteFile = "RemoteFile";
        public const string ParameterKeySearchMask = "SearchMask";
        public const string ParameterKeyJobName = "JobName";
        public const string ParameterKeyObjectName = "ObjectName";
        public const string ParameterKeyBackupType = "BackupType";
        public const string ParameterKeyBackupAt = "BackupAt";

        #endregion

        #region CLN
        public const string ParameterKeyFoundFilesCount = "FoundCount";

        public const string ParameterKeySelectCount = "SelectCount";

        public const string ParameterKeyDeletedCount = "DeletedCount";

        /// <summary>
        /// Files differs from the File key above by one letter, so the two are distinct keys in a
        /// record.
        /// </summary>
        public const string ParameterKeyFiles = "Files";

        public const string ParameterKeyObjectType = "ObjectType";

        public const string ParameterKeyPercent = "Percent";

        public const string ParameterKeyFileLength = "FileLength";

        public const string ParameterKeyFileChunkLength = "FileChunkLength";

        public const string ParameterKeyProgressUpload = "ProgressUpload";

        /// <summary>
        /// Logged as Speed alone, while ProgressUpload keeps Upload in its value.
        /// </summary>
        public const string ParameterKeySpeedUpload = "Speed";
        #endregion
    }
}
