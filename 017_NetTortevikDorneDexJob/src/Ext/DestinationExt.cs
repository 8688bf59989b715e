/*
 * Copies a destination file's name, id and length into a new log record, with the caller supplying
 * whether the file exists.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Job.Ext
    {
    public static class DestinationExt
        {
        public static IBackupObjectFileInfo ToLogInfo(this IDestinationFileInfo fileInfo, Boolean exist)
            {
            // The existence flag comes only from the caller, not from the file info.
            return new BackupObjectFileInfo
                {
                    FileName = fileInfo.Name,
                    Id = fileInfo.Id,
                    Exist = exist,
                    FileSize = fileInfo.Length
                };
            }
        }
    }
