/*
 * Restore options: a status message, plus one property that is a compile error to use.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Interface.Restore
{
    public interface IRestoreOptions
    {
        [Obsolete("Always true", true)]
        bool DisconnectAllApps { get; }
        string StatusMessage { get; }
    }
}
