/*
 * Builds a default Yandex Disk destination record; every Yandex Disk job counts as default.
 */
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultYandexDiskSetting
    {
        public static bool IsDefaultSettings(this JobDestinationYandexDiskInfoDto info)
        {
            // info is not inspected, so the answer is true for any input.
            return true;
        }

        public static JobDestinationYandexDiskInfoDto CreateDefaultSettings()
        {
            // Display name, access token and refresh token all start empty.
            var info = new JobDestinationYandexDiskInfoDto
            {
                JobId = null,
                YandexDiskAccessInfo = new TokenInfo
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
