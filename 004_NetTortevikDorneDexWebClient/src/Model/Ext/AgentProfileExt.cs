/*
 * Maps a service AgentProfile to the local one, copying only Version and WorkingDir; no other
 * local profile properties are set here.
 */
using System;
using Net.Tortevik.DorneDex.Web.Client.AccountContent;
using LocalData = Net.Tortevik.DorneDex.Defs.Model;

namespace Net.Tortevik.DorneDex.Web.Client.Model.Ext
{
	public static class AgentProfileExt
	{
		public static LocalData.AgentProfile ToLocalData(this AgentProfile profile)
		{
			return new LocalData.AgentProfile()
			{
				Version = profile.Version,
				WorkingDir = profile.WorkingDir,
			};
		}
	}
}
