using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
    /// <summary>
    /// 单次还原信息
    /// </summary>
    public interface IRestoreSingleInfo : INotifyPropertyChanged, IRestoreObjectInfo
    {
        /// <summary>
        /// 本地文件路径
        /// </summary>
        string PathToFile { get; set; }
    }
}
