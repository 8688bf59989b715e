/*
 * A second default helper for Box jobs, with the same always-true check and a factory that also
 * clears the token's display name.
 */
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultBoxSettings
    {
        public static bool IsDefaultSettings(this JobDestinationBoxInfo info)
        {
            // Never reads info; every call yields true.
            return true;
        }

        public static JobDestinationBoxInfo CreateDefaultSettings()
        {
            // Unlike DefaultBoxSetting, this also sets DislayName to empty.
            var info = new JobDestinationBoxInfo
            {
                JobId = null,
                BoxAccessInfo = new TokenInfo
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
