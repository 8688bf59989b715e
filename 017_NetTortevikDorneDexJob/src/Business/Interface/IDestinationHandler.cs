/*
 * Sends one object's backup files to a set of destinations and returns the files for each
 * destination. Along with the files, the caller passes sizes, a hash and the last binary log, plus
 * callbacks that map each local file to a remote name and turn an object name into a valid one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Net.Tortevik.PRINORA.Defs;
using Def = Net.Tortevik.PRINORA.Defs.Def;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDestinationHandler
    {
        IDestinationFiles[] SendToDestinations(Def.ApplicationType applicationType, 
            string objectName, string originalObjectName, char backupType, byte objectType, long size, long archiveSize, string databaseHash, string lastBinLog,
            IEnumerable<IDestination> destinations, FileInfo[] files, 
            IJobRunInfo runInfo, IJobRunValues runParameters, IJobRunReport runReport, Func<FileInfo, string> getRemoteFileName, Func<string, string> getValidObjectName, IDestinationFiles[] reportFiles);
    }
}
