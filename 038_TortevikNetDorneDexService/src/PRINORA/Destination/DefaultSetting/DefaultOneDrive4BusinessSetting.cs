/*
 * Builds a default OneDrive for Business destination record; the check always reports default.
 */
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultOneDrive4BusinessSetting
    {
        public static bool IsDefaultSettings(this JobDestinationOneDrive4BusinessInfo info)
        {
            // Constant true, so the business endpoint plays no part in the answer.
            return true;
        }

        public static JobDestinationOneDrive4BusinessInfo CreateDefaultSettings()
        {
            // Besides the empty token, a settings object with an empty EndPoint is created, so
            // callers get a non-null OneDriveForBusinessSettings.
            var info = new JobDestinationOneDrive4BusinessInfo
            {
                JobId = null,
                OneDrive4BusinessAccessInfo = new TokenInfo
                {
                    DislayName = string.Empty,
                    AccessToken = string.Empty,
                    RefreshToken = string.Empty
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                DestinationId = null,
                OneDriveForBusinessSettings = new OneDriveForBusinessSettingsInfo { EndPoint = string.Empty },
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
