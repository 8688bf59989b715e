using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Just what a configuration is listed by: its id, its short type code and its name.
    /// </summary>
    public interface IConfigurationShortInfo
    {
        DestinationId Id { get; set; }

        short DestinationType { get; set; }

        string Name { get; set; }
    }
}
