/*
 * Script kind plus its text as a string collection, with property-change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public interface ICommandScript : INotifyPropertyChanged
    {
        ScriptType ScriptType { get; set; }

        ICollection<string> Text { get; set; }
    }
}
