/*
 * Defines the default Amazon S3 destination settings and tests whether a job's S3 destination
 * still matches them. The job-level check defers to the settings-level check only when no path is
 * set. CreateDefaultSettings builds a record from the same constants those checks compare against.
 */
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultAmazonSetting
    {
        /// <summary>
        /// Shared by the check and the factory so the two agree; changing it changes which existing
        /// settings count as default.
        /// </summary>
        public const int DefaultMultipleParallelThread = 4;
        public const AmazonS3StorageClass DefaultS3StorageClass = AmazonS3StorageClass.Standard;

        /// <summary>
        /// A non-empty path alone makes the settings non-default. With no path, a missing
        /// AmazonSettingsInfo counts as default; otherwise all four values must match, so for
        /// example 8 threads gives false.
        /// </summary>
        public static bool IsDefaultSettings(this JobDestinationAmazonS3Info info)
        {
            var isPathNullOrEmpty = string.IsNullOrEmpty(info.JobDestinationSettings?.Path);
            if (isPathNullOrEmpty)
            {
                return info.AmazonSettingsInfo?.IsDefaultSettings() ?? true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsDefaultSettings(this AmazonS3SettingsInfo info)
        {
            // Bucket is not compared, so any bucket name can still count as default.
            return info.MultipleParallelThread == DefaultMultipleParallelThread &&
                info.StorageClass == DefaultS3StorageClass &&
                !info.TransferAcceleration &&
                info.AmazonS3ServerEncryption == AmazonS3ServerEncryption.Disabled;
        }

        public static JobDestinationAmazonS3Info CreateDefaultSettings()
        {
            // IDs are null, and credentials and bucket are empty. IsDefaultAdvancedSetting is set
            // to true directly rather than computed.
            var info = new JobDestinationAmazonS3Info
            {
                JobId = null,
                AmazonAccessInfo = new AmazonS3AccessInfo
                {
                    SecretKey = string.Empty,
                    AccessKey = string.Empty
                },
                AmazonSettingsInfo = new AmazonS3SettingsInfo
                {
                    Bucket = string.Empty,
                    StorageClass = DefaultS3StorageClass,
                    MultipleParallelThread = DefaultMultipleParallelThread,
                    AmazonS3ServerEncryption = AmazonS3ServerEncryption.Disabled
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                DestinationId = null,
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
