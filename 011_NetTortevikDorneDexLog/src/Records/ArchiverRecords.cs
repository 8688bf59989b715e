/*
 * Action type strings and an error key for archiver warnings; the key has the same value, Error,
 * as DestinationRecords.ParameterKeyErrorMessage.
 */
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Log.Records
{
    public static class ArchiverRecords
    {
        public const string ActionTypeZip7ArchiverWarning1 = "Arch_Zip7Warning1";
        public const string ActionTypeXceedArchiverWarning1 = "Arch_XceedWarning1";
        public const string ParameterKeyErrorMessage = "Error";
    }
}
