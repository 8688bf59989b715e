/*
 * Restore job settings: the base job info plus property-change notification, a list of per-object
 * restore items, one single-restore entry and an operation type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Job.Core.Base;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    /// <summary>
    /// Job 对象信息
    /// </summary>
    public interface IRestoreJobInfo : IBaseJobInfo, INotifyPropertyChanged
    {
        List<IRestoreJobItemInfo> RetoreJobInfos { get; set; }

        IRestoreSingleInfo RestoreSingleInfo { get; set; }

        RestoreOperationType RestoreOperationType { get; set; }
    }
}
