using System;
using System.ComponentModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Stored settings of one destination, from which the destination itself is built.
    /// </summary>
    public interface IConfiguration : INotifyPropertyChanged
    {
        /// <summary>
        /// Kind of destination (1 Folder, 2 FTP, 3 Amazon S3, ... see Destinations).
        /// </summary>
        short DestinationTypeId { get; }

        DestinationId Id { get; set; }

        string Name { get; set; }

        int Version { get; set; }

        IDestinationAccessInfo AccessInfo { get; set; }

        IConfigurationInfo<IConfiguration> ConfigurationInfo { get; }

        IConfigurationPresenter ConfigurationPresenter { get; }

        /// <summary>
        /// Builds a new destination; InitializeDestination runs on it before it is returned.
        /// </summary>
        IDestination CreateDestination();

        event EventHandler<DestinationEventArgs> InitializeDestination;
    }
}
