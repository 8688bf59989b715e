/*
 * Builds the names shown for a B2 configuration: the name is the bucket name, and the display name
 * adds the job's destination path.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeConfigurationPresenter : ConfigurationPresenterBase
    {
        private const string NameFormat = "{0}";
        private const string DisplayNameFormat = "{0}:{1}";

        public BackBlazeConfigurationPresenter(IConfiguration configuration)
            : base(configuration)
        {}

        protected override string DoCreateName()
        {
            BackBlazeConfiguration configuration = Configuration as BackBlazeConfiguration;
            return string.Format(NameFormat, configuration.BucketName);
        }

        protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
        {
            BackBlazeConfiguration configuration = Configuration as BackBlazeConfiguration;
            if(jobDestinationInfo==null)
            {
                return configuration.Name;
            }

            BackBlazeJobDestinationInfo destinationInfo = jobDestinationInfo as BackBlazeJobDestinationInfo;
            var path = destinationInfo.Path;
            // With no job info or an empty path, the display name is just the configuration name.
            // Otherwise the leading path separators are trimmed and the path follows a colon, so
            // name "media" with path "docs" gives "media:docs".
            return string.IsNullOrEmpty(path)
                ? configuration.Name
                : string.Format(DisplayNameFormat, configuration.Name, path.TrimStart(BackBlazeFileHandler.PathSeparators));
        }
    }
}
