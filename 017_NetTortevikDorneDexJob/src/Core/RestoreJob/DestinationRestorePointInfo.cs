/*
 * Holds one restore point found at a destination: its object type, timestamp and file names. The
 * constructor copies the file names into an array, so later changes to the source sequence don't
 * reach this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Log.Backup;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    public class DestinationRestorePointInfo
    {
        public DestinationRestorePointInfo(ObjectType objectType, DateTime timeStamp, IEnumerable<string> fileNames)
        {
            ObjectType = objectType;
            TimeStamp = timeStamp;
            FileNames = fileNames.ToArray();
        }

        public ObjectType ObjectType { get; }

        public DateTime TimeStamp { get; }

        public IEnumerable<string> FileNames { get; }
    }
}
