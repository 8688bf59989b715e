using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
    /// <summary>
    /// Release data info container type
    /// </summary>
    [DataContract]
    public class ReleaseDataInfo
    {
        /// <summary>
        /// Download url
        /// </summary>
        [DataMember]
        public string DownloadUrl { get; set; }
        /// <summary>
        /// SHA256 hash
        /// </summary>
        [DataMember]
        public byte[] SHA256 { get; set; }
        /// <summary>
        /// Release data size in bytes
        /// </summary>
        [DataMember]
        public long Size { get; set; }


        /// <summary>
        /// ToString method override
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Renders the hash as uppercase hex with no separators, for example bytes 0x1A,0x2B
            // give "1A2B"; a null hash prints as empty.
            var sha256Hex = SHA256 != null
                ? BitConverter.ToString(SHA256).Replace("-", String.Empty)
                : String.Empty;

            return $"DownloadUrl: \"{DownloadUrl}\"; Size: \"{Size}\"; SHA256: \"{sha256Hex}\"";
        }
    }
}
