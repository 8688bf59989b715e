/*
 * Builds a default Google Drive destination record; every Google Drive job counts as default.
 */
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultGoogleDriveSetting
    {
        public static bool IsDefaultSettings(this JobDestinationGoogleDriveInfo info)
        {
            // Returns true unconditionally; info is not inspected.
            return true;
        }

        public static JobDestinationGoogleDriveInfo CreateDefaultSettings()
        {
            // Access token, refresh token and display name all start empty.
            var info = new JobDestinationGoogleDriveInfo
            {
                JobId = null,
                GoogleDriveAccessInfo = new TokenInfo
                {
                    DislayName = string.Empty,
                    AccessToken = string.Empty,
                    RefreshToken = string.Empty
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                DestinationId = null,
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
