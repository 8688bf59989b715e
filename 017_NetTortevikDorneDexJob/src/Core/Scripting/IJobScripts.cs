/*
 * Before and after script entry collections, a read-only HasScripts flag and a nullable Enabled
 * flag, with property-change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public interface IJobScripts : INotifyPropertyChanged
    {
        ICollection<IScriptEntry> ScriptsBefore { get; set; }
        
        ICollection<IScriptEntry> ScriptsAfter { get; set; }

        bool HasScripts { get; }

        bool? Enabled { get; set; }
    }
}
