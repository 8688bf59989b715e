/*
 * Event arguments that carry one agent identificator, set in the constructor and read-only to
 * handlers afterwards.
 */
using Net.Tortevik.DorneDex.Defs.Model;
using System;

namespace Tortevik.Net.DorneDex.Service.Context
{
    public class UpdatedAgentIdentificatorEventArgs : EventArgs
    {
        public UpdatedAgentIdentificatorEventArgs(AgentIdentificator agentIdentificator)
        {
            AgentIdentificator = agentIdentificator;
        }

        public AgentIdentificator AgentIdentificator { get; private set; }
    }
}
