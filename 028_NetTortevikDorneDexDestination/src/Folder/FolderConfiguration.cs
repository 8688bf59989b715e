/*
 * Describes a folder destination with type id 1: a target Path and FolderAccessInfo credentials
 * that are created on demand. Its factory overrides pass this instance to a new info, destination
 * and presenter object. Copying takes two steps: DoCreateInstance carries over Id and Name, and
 * DoCopyTo carries over Path.
 */
using System;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Folder {
    /// <summary>
    /// Конфигурация для сохранения копий резерва в папку.
    /// </summary>
    public class FolderConfiguration : ConfigurationBase {
        #region Constructors

        public FolderConfiguration() {
            // Starts empty rather than null; FolderConfigurationInfo treats both as not set.
            Path = string.Empty;
        }

        #endregion

        #region Base abstract overrides

        protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo() {
            return new FolderConfigurationInfo(this);
        }

        public override IDestinationAccessInfo AccessInfo {
            // Creates an empty FolderAccessInfo on first read, and again after null was assigned,
            // so this getter never returns null.
            get { return _accessInfo ?? (_accessInfo = new FolderAccessInfo()); }
            set {
                // Compares references, so assigning an equal but distinct object still raises
                // PropertyChanged.
                if (!ReferenceEquals(_accessInfo, value)) {
                    _accessInfo = value;
                    RaisePropertyChanged(nameof(AccessInfo));
                }
            }
        }
        private IDestinationAccessInfo _accessInfo;

        /// <summary>
        /// Идентификатор типа назначения -- <b>1</b>.
        /// </summary>
        public override Int16 DestinationTypeId {
            get { return 1; }
        }

        protected override IDestination DoCreateDestination() {
            return new FolderDestination(this);
        }

        protected override IConfiguration DoCreateInstance() {
            return new FolderConfiguration
            {
                Id = Id,
                Name = Name
            };
        }

        protected override void DoCopyTo(IConfiguration value) {
            // Copies only Path, and only when the target is a FolderConfiguration; any other
            // target is left unchanged.
            var fileConfigurationValue = value as FolderConfiguration;
            if (fileConfigurationValue != null)
                fileConfigurationValue.Path = Path;
        }

        #endregion

        #region Path

        [XmlAttribute("Path")]
        public String Path {
            get { return _path; }
            set {
                if (_path != value) {
                    _path = value;
                    RaisePropertyChanged(nameof(Path));
                }
            }
        }
        private String _path;

        #endregion

        protected override IConfigurationPresenter DoCreateConfigurationPresenter() {
            return new FolderConfigurationPresenter(this);
        }
    }
}
