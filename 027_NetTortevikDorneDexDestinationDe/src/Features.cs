using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace Net.Tortevik.DorneDex.Destination.Defs
{
    using System.Collections.Generic;

    /// <summary>
    /// \brief Static container for job features and destination features and other bitwise flags.
    /// </summary>
    public static class Features
    {

        /// <summary>
        /// \brief Job features
        /// </summary>
        public const short AesEncryptionJobFeatureId = 1;

        /// <summary>
        /// A new dictionary on every call, so callers may change it without touching other callers.
        /// </summary>
        public static Dictionary<short, string> CreateJobFeaturesDictionary()
        {
            return new Dictionary<short, string>
            {
                { AesEncryptionJobFeatureId, Strings.Dst_AesEncryptionJobFeatureName },
            };
        }

        /// <summary>
        /// \brief Destination features
        /// </summary>
        public const short FtpsDestinationFeatureId = 1;
        /// <summary>
        /// Job feature ids and destination feature ids are separate sets, so id 1 means AES
        /// encryption in one and FTPS in the other; do not merge the two dictionaries.
        /// </summary>
        public const short SftpDestinationFeatureId = 2;

        public static Dictionary<short, string> CreateDestinationFeaturesDictionary()
        {
            // Names come from localized resources and follow the current UI culture at the time of
            // the call.
            return new Dictionary<short, string>
            {
               { FtpsDestinationFeatureId, Strings.Dst_FtpsDestinationFeatureName },
               { SftpDestinationFeatureId, Strings.Dst_SftpDestinationFeatureName },
            };
        }
    }
}
