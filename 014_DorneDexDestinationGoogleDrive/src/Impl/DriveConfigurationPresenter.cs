/*
 * Supplies names for a Google Drive configuration. One name comes from the account's about
 * information when a client can connect. A display name joins the configuration name with the
 * job's destination path.
 */
using Net.Tortevik.Client.GoogleDrive.Business.Interaction;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
    /// <summary>
    /// Represents target configuration presenter
    /// </summary>
    public class DriveConfigurationPresenter : ConfigurationPresenterBase
    {
        /// <summary>
        /// Format for final location display name
        /// </summary>
        private const string DisplayNameFormat = "{0}:{1}";

        public DriveConfigurationPresenter(IConfiguration configuration)
            : base(configuration)
        {
        }

        #region Overrides of ConfigurationPresenterBase

        protected override string DoCreateName()
        {
            string name;

            // Builds a standalone client from the configuration, cast with as, rather than using a
            // connection's cached client.
            var client = DriveConnection.CreateDriveClient(Configuration as DriveConfiguration);

            if (client.IsConnected)
            {
                var request = new DriveAboutRequest();
                // The name comes from the about response. Any exception thrown by Execute goes to
                // the caller.
                name = client.Execute(request).Data.Name;
            }
            else
            {
                // With no connection the name is an empty string.
                name = string.Empty;
            }

            return name;
        }

        protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
        {
            string displayName;

            if (jobDestinationInfo == null)
            {
                // With no job information the plain configuration name is shown.
                displayName = Configuration.Name;
            }
            else
            {
                var path = jobDestinationInfo.Path;

                if (string.IsNullOrEmpty(path))
                {
                    displayName = Configuration.Name; // Root location
                }
                else
                {
                    // Leading separator characters are removed before formatting. If '/' is among
                    // PathSeparators, name "Drive" and path "/Backup/Daily" give
                    // "Drive:Backup/Daily".
                    path = path.TrimStart(DriveFileHandler.PathSeparators);
                    displayName = string.Format(DisplayNameFormat, Configuration.Name, path);
                }
            }

            return displayName;
        }
        #endregion Overrides of ConfigurationPresenterBase
    }
}
