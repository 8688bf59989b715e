/*
 * Plain holder for a destination's id, type number and name, with no validation or change
 * notification.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class ConfigurationShortInfo : IConfigurationShortInfo
    {
        public DestinationId Id { get; set; }
        public short DestinationType { get; set; }
        public string Name { get; set; }
    }
}
