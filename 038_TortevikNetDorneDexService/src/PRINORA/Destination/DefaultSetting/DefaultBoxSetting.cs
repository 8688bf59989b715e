/*
 * Builds a default Box destination record; the check treats every Box job as default, whatever it
 * contains.
 */
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultBoxSetting
    {
        public static bool IsDefaultSettings(this JobDestinationBoxInfo info)
        {
            // Returns true without reading info, so even a null receiver gives true.
            return true;
        }

        public static JobDestinationBoxInfo CreateDefaultSettings()
        {
            // The access and refresh tokens start empty; DislayName is not set here.
            var info = new JobDestinationBoxInfo
            {
                JobId = null,
                BoxAccessInfo = new TokenInfo
                {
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
