/*
 * Carries the agent identificator that an update produced, for handlers of the matching event.
 */
using System;
using Net.Tortevik.DorneDex.Defs.Model;

namespace Tortevik.Net.DorneDex.Service.Context.Update
{
	public class UpdatedAgentIdentificatorEventArgs: EventArgs
	{
		public UpdatedAgentIdentificatorEventArgs(AgentIdentificator agentIdentificator)
		{
			AgentIdentificator = agentIdentificator;
		}

		public AgentIdentificator AgentIdentificator { get; private set; }
	}
}
