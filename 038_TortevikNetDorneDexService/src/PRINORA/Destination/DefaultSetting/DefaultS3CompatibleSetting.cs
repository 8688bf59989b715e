/*
 * Defaults and default checks for S3-compatible destinations, where what counts as default depends
 * on the chosen preset. The job check first asks the settings check and then requires an empty
 * path. The factory starts on the AmazonS3 preset, with multipart upload on and the shared thread
 * count.
 */
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using S3PresetType = Net.Tortevik.PRINORA.Defs.Destination.S3Compatible.S3PresetType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultS3CompatibleSetting
    {
        /// <summary>
        /// A byte, matching the type of MultipleParallelThread that it is compared against.
        /// </summary>
        public const byte DefaultMultipleParallelThread = 4;

        /// <summary>
        /// The settings check runs first, and the path is only examined if that check passes. With
        /// default settings, a null or empty path gives true.
        /// </summary>
        public static bool IsDefaultAdvancedSettings(this JobDestinationS3CompatibleInfo info)
        {
            var isSettingsDefault = info.S3SettingsInfo.IsDefaultAdvancedSettings();
            if (!isSettingsDefault)
            {
                return false;
            }

            var isPathNullOrEmpty = string.IsNullOrEmpty(info.JobDestinationSettings?.Path);
            return isPathNullOrEmpty;
        }

        public static bool IsDefaultAdvancedSettings(this S3CompatibleSettingsInfo info)
        {
            // PresetType is stored as a byte and cast to S3PresetType. A value with no case below
            // keeps the initial true.
            var preset = (S3PresetType)info.PresetType;

            var isDefaultSettings = true;
            switch (preset)
            {
                // The Amazon preset is the strictest: it needs multipart upload on, exactly 4
                // threads and virtual-hosted addressing. Disabled multipart or any other
                // addressing mode gives false.
                case S3PresetType.AmazonS3:
                    isDefaultSettings = info.SupportMultipartUpload &&
                                        info.MultipleParallelThread == DefaultMultipleParallelThread &&
                                        info.AddressingMode == S3AddressingMode.VirtualHostedStyle;
                    break;
                // DigitalOcean has no setting compared here, so it always counts as default.
                case S3PresetType.DigitalOcean:
                    isDefaultSettings = true;
                    break;
                // Wasabi, Linode, BackBlaze and Custom compare only the thread count; for example,
                // 8 threads gives false and 4 gives true.
                case S3PresetType.Wasabi:
                    isDefaultSettings = info.MultipleParallelThread == DefaultMultipleParallelThread;
                    break;
                case S3PresetType.Linode:
                    isDefaultSettings = info.MultipleParallelThread == DefaultMultipleParallelThread;
                    break;
                case S3PresetType.BackBlaze:
                    isDefaultSettings = info.MultipleParallelThread == DefaultMultipleParallelThread;
                    break;
                case S3PresetType.Custom:
                    isDefaultSettings = info.MultipleParallelThread == DefaultMultipleParallelThread;
                    break;
            }

            return isDefaultSettings;
        }

        public static JobDestinationS3CompatibleInfo CreateDefaultSettings()
        {
            // Bucket and EndPoint are null rather than empty, while the region is an empty string.
            // PresetType holds the byte value of AmazonS3.
            var info = new JobDestinationS3CompatibleInfo
            {
                JobId = null,
                DestinationId = null,
                S3AccessInfo = new AmazonS3AccessInfo
                {
                    AccessKey = string.Empty,
                    SecretKey = string.Empty
                },
                S3SettingsInfo = new S3CompatibleSettingsInfo
                {
                    Bucket = null,
                    EndPoint = null,
                    AuthenticationRegion = string.Empty,
                    MultipleParallelThread = DefaultMultipleParallelThread,
                    SupportMultipartUpload = true,
                    PresetType = (byte)S3PresetType.AmazonS3
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                IsDefaultAdvancedSetting = true,
            };

            return info;
        }
    }
}
