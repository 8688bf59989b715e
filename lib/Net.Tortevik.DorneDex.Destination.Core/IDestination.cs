using System;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// One place backups are stored, built from its configuration: its connection, file handler
    /// and connection test, the job settings it is used with and the log it writes to.
    /// </summary>
    public interface IDestination : INotifyPropertyChanged, IDisposable
    {
        string Name { get; }

        DestinationFeatureEnum Features { get; }

        IConfiguration Configuration { get; }

        IConnection Connection { get; }

        IFileHandler FileHandler { get; }

        ITest Test { get; }

        IJobDestinationInfo JobDestinationInfo { get; set; }

        IJobContext JobContext { get; set; }

        ILogger Logger { get; set; }
    }
}
