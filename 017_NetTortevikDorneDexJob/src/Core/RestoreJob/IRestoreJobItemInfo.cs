/*
 * Restore item: object name and renaming settings plus a nullable DateTime to restore to.
 */
using System;
using Net.Tortevik.DorneDex.Job.Core.Base;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    public interface IRestoreJobItemInfo : IRestoreObjectInfo
    {
        /// <summary>
        /// 还原到时间信息
        /// </summary>
        DateTime? DateTime { get; set; }
    }
}
