/*
 * Full job definition built on IBaseJobInfo: database and folder sources, local storage method,
 * output file naming, compression, destinations, schedule, scripts and triggers.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Job.Core.Triggers;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IJobInfo : IBaseJobInfo
    {
        IDatabaseBackupInfo DatabaseBackupInfo { get; set; }
        IFolderBackupInfo FolderBackupInfo { get; set; }
        LocalStorageMethod LocalStorageMethod { get; set; }
        /// <summary>
        /// Obsolete as an error, so any code that reads or sets OutputFormat fails to compile; the
        /// attribute names OutputFileNameFormat in its place.
        /// </summary>
        [Obsolete("Use OutputFileNameFormat", true)]
        string OutputFormat { get; set; }
        OutputFileFormat OutputFileNameFormat { get; set; }
        ICompressionInfo CompressionInfo { get; set; }
        ICollection<JobDestinationData> Destinations { get; set; }
        bool IsBackupToSubFolders { get; set; }

        /// <summary>
        /// Obsolete only as a warning, unlike OutputFormat; the attribute points to
        /// GetJobCredentials from IBaseJobInfo.
        /// </summary>
        [Obsolete("Use GetJobCredentials method")]
        JobCredentials JobCredentials { get; set; }

        IScheduleInfo ScheduleInfo { get; set; }
        IJobScripts JobScripts { get; set; }
        ICollection<IJobTrigger> JobTriggers { get; set; }
        ISchedulePointInfo GetNextExecution();

        IJobTriggersFactory CreateJobTriggersFactory();
    }
}
