/*
 * Holds three flags that tell an update whether to wait for silent mode, for the configuration
 * client and for running jobs. The parameterless constructor leaves all three false.
 */
namespace Tortevik.Net.DorneDex.Service.Context
{
    public class UpdateSettings
    {
        public UpdateSettings()
        {
        }

        public UpdateSettings(bool waitForSilentMode, bool waitForConfigurationClient, bool waitForJobs): this()
        {
            WaitForSilentMode = waitForSilentMode;
            WaitForConfigurationClient = waitForConfigurationClient;
            WaitForJobs = waitForJobs;
        }
        public bool WaitForSilentMode { get; set; }

        public bool WaitForConfigurationClient { get; set; }

        public bool WaitForJobs { get; set; }
    }
}
