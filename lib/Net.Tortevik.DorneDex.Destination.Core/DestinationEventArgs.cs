using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Names the destination an event concerns; kept exactly as passed, with no null check.
    /// </summary>
    public class DestinationEventArgs : EventArgs
    {
        public DestinationEventArgs(IDestination destination)
        {
            Destination = destination;
        }

        public IDestination Destination { get; }
    }
}
