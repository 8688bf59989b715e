/*
 * Sends a backup object's local files to a set of destinations, along with sizes, run state and a
 * report, and maps each file to a remote name through a callback; its events mark connections
 * opening and closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IDestinationHandler
    {
        void SendToDestinations(string objectName, char backupType, byte objectType, long size, long archiveSize, IEnumerable<IDestination> destinations, FileInfo[] files, IJobRunInfo runInfo, IJobRunValues runParameters, IJobRunReport runReport, Func<FileInfo, string> getRemoteFileName);
        event EventHandler<DestinationConnectionChangeEventArgs> ConnectionOpening;
        event EventHandler<DestinationConnectionChangeEventArgs> ConnectionClosing;
    }
}
