/*
 * Builds a default personal OneDrive destination record with an always-true default check.
 */
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultOneDriveSetting
    {
        public static bool IsDefaultSettings(this JobDestinationOneDriveInfo info)
        {
            // info is never read; any input, null included, yields true.
            return true;
        }

        public static JobDestinationOneDriveInfo CreateDefaultSettings()
        {
            // The token starts with an empty display name, access token and refresh token.
            var info = new JobDestinationOneDriveInfo
            {
                JobId = null,
                OneDriveAccessInfo = new TokenInfo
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
