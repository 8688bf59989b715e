namespace Tortevik.Net.DorneDex.Service.Context.Update
{
	/// <summary>
	/// Flags telling the update what to wait for. The parameterless constructor leaves every flag
	/// false and Mode at its default value.
	/// </summary>
	public class UpdateSettings
	{

        public UpdateSettings()
		{
        }

		public UpdateSettings(bool waitForSilentMode, bool waitForConfigurationClient, bool waitForJobs, UpdateMode mode):this()
		{
			WaitForSilentMode = waitForSilentMode;
            WaitForConfigurationClient = waitForConfigurationClient;
			WaitForJobs=waitForJobs;
			Mode = mode;
		}

		/// <summary>
		/// Installer has been run in silent mode. Silent mode means that the user is not active and intensive mode is disabled and the agent can be restarted automatically.
		/// </summary>
		public bool WaitForSilentMode { get; set; }
        /// <summary>
        /// Configuration client connected. Update settings code might be changed so the update has not to be run until the client is in intensive mode or not connected.
        /// </summary>
        public bool WaitForConfigurationClient { get; set; }
        /// <summary>
        /// Download, backup, restore, equality processes connected. Update has not to be run until one process is connected. Otherwise the backup results are not reported.
        /// </summary>
        public bool WaitForJobs { get; set; }
        public UpdateMode Mode { get; set; }
	}
}
