/*
 * Builds an AgentSettings contract object from the app settings' agent name and working directory,
 * plus the agent id the caller passes in.
 */
using Net.Tortevik.DorneDex.Defs.AccountContent;
using PRINORA.Channel.Contract.DataContract.AppOptions;

namespace Net.Tortevik.DorneDex.Job.Cli.Ext
{
	internal static class AgentSettingsExt
	{
		internal static AgentSettings ToServiceData(this DorneDexAppSettings value, int agentId)
		{
			return new AgentSettings
			       {
				       AgentId          = agentId,
				       AgentName        = value.AgentName,
				       WorkingDirectory = value.WorkingDirectory
			       };
		}
	}
}
