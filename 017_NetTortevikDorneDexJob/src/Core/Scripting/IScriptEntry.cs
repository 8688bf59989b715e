using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public interface IScriptEntry : INotifyPropertyChanged
    {
        ICommandScript CommandScript { get; set; }
        
        /// <summary>
        /// Остановить выполнение подзадачи, если данный скрипт либо не запустился, либо вернул текст, указывающий на ошибку выполнения
        /// </summary>
        bool StopOnFailed { get; set; }

        /// <summary>
        /// Maximum run time allowed for this script.
        /// </summary>
        TimeSpan Timeout { get; set; }

        /// <summary>
        /// Backup object types data refer to.
        /// </summary>
        /// <remarks>
        /// The <see cref="IBackupObjectType"/> instances are taken from the <see cref="IBackupResult"/> instance.
        /// </remarks>
        Collection<IBackupObjectType> BackupTypes { get; set; }
    }
}
