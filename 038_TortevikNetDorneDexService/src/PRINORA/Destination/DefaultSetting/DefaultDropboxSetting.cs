/*
 * Builds a default Dropbox destination record; the check treats every Dropbox job as default.
 */
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultDropboxSetting
    {
        public static bool IsDefaultSettings(this JobDestinationDropboxInfo info)
        {
            // info is never read, so this is true for any input, null included.
            return true;
        }

        public static JobDestinationDropboxInfo CreateDefaultSettings()
        {
            // Only AccessToken and DislayName are set; RefreshToken is left unset.
            var info = new JobDestinationDropboxInfo
            {
                JobId = null,
                Token = new TokenInfo
                {
                    AccessToken = string.Empty,
                    DislayName = string.Empty,
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                DestinationId = null,
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
