/*
 * Defaults for the BackBlaze destination, where only the job path decides whether the settings are
 * default.
 */
using PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultBackBlazeSetting
    {
        public static bool IsDefaultSettings(this JobDestinationBackBlazeInfoDto info)
        {
            // Uses IsNullOrWhiteSpace, so a path of only spaces still counts as default, unlike
            // the IsNullOrEmpty checks for Amazon and Azure. A null JobDestinationSettings also
            // counts as default.
            return string.IsNullOrWhiteSpace(info.JobDestinationSettings?.Path);
        }

        public static JobDestinationBackBlazeInfoDto CreateDefaultSettings()
        {
            // Account ID, application key and bucket name all start empty.
            var info = new JobDestinationBackBlazeInfoDto
            {
                JobId = null,
                BackBlazeAccessInfo = new BackBlazeAccessInfoDto
                {
                    AccountId = string.Empty,
                    ApplicationKey = string.Empty
                },
                BackBlazeSettingsInfo = new BackBlazeSettingsInfoDto
                {
                    BucketName = string.Empty,
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                DestinationId = null,
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
