/*
 * Defaults for a folder destination, where the default test looks only at the login and password.
 */
using PRINORA.Channel.Contract.DataContract.Destination.Folder;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultFolderSetting
    {
        /// <summary>
        /// Neither the folder path nor JobDestinationSettings is examined. A missing
        /// FolderAccessInfo counts as default.
        /// </summary>
        public static bool IsDefaultSettings(this JobDestinationFolderInfo info)
        {
            return info.FolderAccessInfo?.IsDefaultSettings() ?? true;
        }

        public static bool IsDefaultSettings(this FolderAccessInfo info)
        {
            // Both must be null or empty, so a login without a password already gives false.
            return string.IsNullOrEmpty(info.Login) && string.IsNullOrEmpty(info.Password);
        }

        public static JobDestinationFolderInfo CreateDefaultSettings()
        {
            // Path is empty here, yet IsDefaultSettings would return true for any path.
            var info = new JobDestinationFolderInfo
            {
                JobId = null,
                FolderAccessInfo = new FolderAccessInfo
                {
                    Password = string.Empty,
                    Login = string.Empty
                },
                FolderDestinationSettingsInfo = new FolderDestinationSettingsInfo
                {
                    Path = string.Empty
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                DestinationId = null,
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
