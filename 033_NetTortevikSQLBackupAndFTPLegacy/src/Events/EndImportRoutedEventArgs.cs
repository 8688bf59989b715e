/*
 * Carries the result of an import: whether it succeeded, the exception message on failure, and the
 * new job id once saving succeeded.
 */
using System;

namespace Net.Tortevik.SQLBackupAndFTP.Legacy.Events
{
    public class EndImportRoutedEventArgs : EventArgs
    {
        public EndImportRoutedEventArgs(bool isSuccess, string errorMessage, int? jobId)
        {
            IsSuccess = isSuccess;
            ErrorMessage = errorMessage;
            JobId = jobId;
        }

        public bool IsSuccess { get; }

        public string ErrorMessage { get; }

        public int? JobId { get; }
    }
}
