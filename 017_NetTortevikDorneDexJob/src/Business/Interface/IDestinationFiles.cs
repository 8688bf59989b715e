/*
 * Pairs one destination with its file entries.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDestinationFiles
    {
        IDestination Destination { get; }
        IDestinationFileInfo[] Files { get; }
    }
}
