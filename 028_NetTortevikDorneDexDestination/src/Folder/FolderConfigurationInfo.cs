/*
 * Tracks whether a FolderConfiguration is usable: IsSet is true only when Path is neither null nor
 * empty. The value is computed when the configuration is attached and again on each of its
 * PropertyChanged events, whatever property changed.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Folder {
    /// <summary>
    /// Хранит состояние для <see cref="FolderConfiguration"/>.
    /// </summary>
    public class FolderConfigurationInfo : ConfigurationInfoBase<FolderConfiguration> {
        public FolderConfigurationInfo(FolderConfiguration configuration)
            : base(configuration) {
        }

        protected override void DoSetConfiguration(FolderConfiguration configuration) {
            configuration.PropertyChanged += ConfigurationPropertyChanged;
            IsSet = EvaluateIsSet(configuration);
        }

        protected override void DoDropConfiguration() {
            // Unsubscribes from Configuration, so Configuration must still refer to the object
            // that DoSetConfiguration subscribed to.
            Configuration.PropertyChanged -= ConfigurationPropertyChanged;
        }

        private void ConfigurationPropertyChanged(Object sender, PropertyChangedEventArgs e) {
            var configuration = sender as FolderConfiguration;
            IsSet = EvaluateIsSet(configuration);
        }

        /// <summary>
        /// Вычисляет значение <see cref="IConfigurationInfo.IsSet"/>.
        /// </summary>
        private static Boolean EvaluateIsSet(FolderConfiguration configuration) {
            // For example, Path "D:\Backup" gives true, while "" or null gives false.
            return !string.IsNullOrEmpty(configuration.Path);
        }
    }
}
