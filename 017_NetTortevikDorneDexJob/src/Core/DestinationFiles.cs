/*
 * Pairs a destination with an array of its file infos and exposes both through IDestinationFiles.
 * The array reference is stored as given, so later changes to it show through Files.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Interface;


namespace Net.Tortevik.DorneDex.Job.Core
{
    public class DestinationFiles : IDestinationFiles
    {
        #region Constructors

        public DestinationFiles(IDestination destination, IDestinationFileInfo[] files)
        {
            Destination = destination;
            Files = files;
        }

        #endregion

        #region IDestination

        public IDestination Destination { get; }

        public IDestinationFileInfo[] Files { get; }

        #endregion
    }
}
