/*
 * Event data carrying one destination connection, with a Handled flag that handlers can set.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;


namespace Net.Tortevik.DorneDex.Job.Core
{
    public class DestinationConnectionChangeEventArgs : EventArgs
    {
        public DestinationConnectionChangeEventArgs(IConnection connection)
        {
            Connection = connection;
        }

        public IConnection Connection { get; }

        public bool Handled { get; set; }
    }
}
