using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Compression.Ext
{
    public static class DecryptionInfoExt
    {
        /// <summary>The password to open archives with: empty when decryption is off or not set.</summary>
        public static string GetPassword(this IDecryptionInfo decryptionInfo)
        {
            return decryptionInfo != null && decryptionInfo.IsDecryptionEnabled ? decryptionInfo.Password ?? string.Empty : string.Empty;
        }
    }
}
