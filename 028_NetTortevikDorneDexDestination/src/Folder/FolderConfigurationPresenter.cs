using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Folder {
    /// <summary>
    /// Предоставляет точку доступа к интерфейсу управления <see cref="FolderConfiguration"/>.
    /// Может быть унаследован для перехвата расширением.
    /// </summary>
    public class FolderConfigurationPresenter : ConfigurationPresenterBase {
        public FolderConfigurationPresenter(IConfiguration configuration)
            : base(configuration) {
        }

        /// <summary>
        /// Uses the folder path as the name. Configuration must be a FolderConfiguration, otherwise
        /// conf is null and this throws.
        /// </summary>
        protected override string DoCreateName() {
            var conf = Configuration as FolderConfiguration;
            return conf.Path;
        }

        /// <summary>
        /// jobDestinationInfo is ignored, and the configuration's own name is shown for every job.
        /// </summary>
        protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo) {
            return Configuration.Name;
        }
    }
}
