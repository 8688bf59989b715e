/*
 * Describes a failed import step for WarningImport handlers, which answer by setting Action; the
 * importer reads Action back once the handlers return and stops, ignores or retries.
 */
using System;
using Net.Tortevik.PRINORA.Context.Legacy;
using Net.Tortevik.SQLBackupAndFTP.Legacy.Business;

namespace Net.Tortevik.SQLBackupAndFTP.Legacy.Events
{
    public class WarningImportEventArgs : EventArgs
    {
        public WarningImportEventArgs(bool isCritical, ImportStatus importStatus, object detail, Exception exception)
        {
            IsCritical = isCritical;
            ImportStatus = importStatus;
            Detail = detail;
            Exception = exception;
        }

        public bool IsCritical { get; }

        /// <summary>
        /// Writable only so that handlers can choose the outcome.
        /// </summary>
        public ActionIfWarning Action { get; set; }

        public ImportStatus ImportStatus { get; }

        public object Detail { get; }

        public Exception Exception { get; }
    }
}
