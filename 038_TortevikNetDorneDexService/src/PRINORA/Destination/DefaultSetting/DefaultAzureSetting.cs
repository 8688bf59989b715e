/*
 * Follows the Amazon pattern for Azure: a job counts as default when it has no path and its upload
 * concurrency is 4, and CreateDefaultSettings returns a record with that value and empty account
 * data.
 */
using PRINORA.Channel.Contract.DataContract.Destination.Azure;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultAzureSetting
    {
        /// <summary>
        /// A set path means non-default. With no path, a null AzureSettingsInfo counts as default.
        /// </summary>
        public static bool IsDefaultSettings(this JobDestinationAzureInfo info)
        {
            var isPathNullOrEmpty = string.IsNullOrEmpty(info.JobDestinationSettings?.Path);
            if (isPathNullOrEmpty)
            {
                return info.AzureSettingsInfo?.IsDefaultSettings() ?? true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsDefaultSettings(this AzureSettingsInfo info)
        {
            // Only the concurrency is compared, so the container never affects the result. This
            // literal 4 must match the one in CreateDefaultSettings.
            return info.MaxConcurrentUploads == 4;
        }

        public static JobDestinationAzureInfo CreateDefaultSettings()
        {
            // Account key, account name and container start empty; only MaxConcurrentUploads gets
            // a real value.
            var info = new JobDestinationAzureInfo
            {
                JobId = null,
                AzureAccessInfo = new AzureAccessInfo
                {
                    AccountKey = string.Empty,
                    AccountName = string.Empty,
                },
                AzureSettingsInfo = new AzureSettingsInfo
                {
                    Container = string.Empty,
                    MaxConcurrentUploads = 4
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                DestinationId = null,
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
