/*
 * Lets an XDataSerializer read a destination straight from a DestinationDataInfo message.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Messages.Data.Destination;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext
{
    internal static class SerializerExt
    {
        internal static IConfiguration ReadDestination(this XDataSerializer serializer,
           DestinationDataInfo destinationDataInfo)
        {
            // Passes type, ID, name, version, settings and access info, in that order, to the
            // multi-argument ReadDestination overload and returns the IConfiguration it produces.
            return serializer.ReadDestination(destinationDataInfo.DestinationType, destinationDataInfo.DestinationId,
                destinationDataInfo.DestinationName, destinationDataInfo.DestinationVersion,
                destinationDataInfo.DestinationSettings, destinationDataInfo.AccessInfo);
        }
    }
}
