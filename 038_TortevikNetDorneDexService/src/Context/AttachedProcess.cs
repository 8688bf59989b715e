using System.Collections.Concurrent;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Process;

namespace Tortevik.Net.DorneDex.Service.Context
{
    /// <summary>
    /// Represents a process that is currently attached to the service, including its IPC channel and process type.
    /// </summary>
    internal sealed class AttachedProcess
    {
        /// <summary>
        /// Holds the command channel together with the type of the attached process. Both are fixed
        /// for the lifetime of this object.
        /// </summary>
        public AttachedProcess(ICommandProcess channel, ProcessType processType)
        {
            Channel = channel;
            ProcessType = processType;
        }
        /// <summary>
        /// Gets the command channel used to communicate with the attached process.
        /// </summary>
        public ICommandProcess Channel { get; }

        /// <summary>
        /// Gets the type of process that is attached.
        /// </summary>
        public ProcessType ProcessType { get; }
    }
}
