/*
 * Carries one progress report: the percent reached, from 0 to 100, and the import step that is
 * starting at that point.
 */
using System;
using Net.Tortevik.PRINORA.Context.Legacy;

namespace Net.Tortevik.SQLBackupAndFTP.Legacy.Events
{
    public class ProgressImportRoutedEventArgs : EventArgs
    {
        public ProgressImportRoutedEventArgs(double percentOfProgress, ImportStatus statusImport)
        {
            PercentOfProgress = percentOfProgress;
            StatusImport = statusImport;
        }

        public double PercentOfProgress { get; }

        public ImportStatus StatusImport { get; }
    }
}
