using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract.License
{
    /// <summary>
    /// Represents license information
    /// </summary>
    [DataContract]
    public class LicenseInfo
    {
        /// <summary>
        /// Serialized by enum member name, so renaming a LicenseType member changes what peers must
        /// recognise.
        /// </summary>
        [DataMember]
        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// Nothing here checks the key, so it may arrive null or empty.
        /// </summary>
        [DataMember]
        public string LicenseShortKey { get; set; }
    }
}
