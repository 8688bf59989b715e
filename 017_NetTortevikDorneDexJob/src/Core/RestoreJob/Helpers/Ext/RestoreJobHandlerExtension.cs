/*
 * Yields the decryption password only when decryption is enabled, and an empty string otherwise.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Internal;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers.Ext
{
    public static class RestoreJobHandlerExtension
    {
        internal static string GetPassword(this IDecryptionInfo decryptionInfo)
        {
            if (!decryptionInfo.IsDecryptionEnabled)
            {
                return string.Empty;
            }

            return decryptionInfo.Password;
        }
    }
}
