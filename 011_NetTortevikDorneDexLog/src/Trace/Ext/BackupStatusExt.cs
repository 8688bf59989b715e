/*
 * Turns an optional backup status or an optional byte into display text, with null giving an empty
 * string.
 */
namespace Net.Tortevik.DorneDex.Log.Trace.Ext
{
    public static class BackupStatusExt
    {
        /// <summary>
        /// A status with a value yields its enum name; null yields string.Empty.
        /// </summary>
        public static string GetName( BackupStatus? value ) => value == null ? string.Empty : value.ToString();

        /// <summary>
        /// A byte yields its decimal digits, for example 5 gives "5"; null yields string.Empty.
        /// </summary>
        public static string GetName( byte? value ) => value == null ? string.Empty :  value.Value.ToString();
    }
}
