using Net.Tortevik.DorneDex.Defs.AccountContent;

namespace DorneDex.App.Context.Model.App.Ext
{
	internal static class VersionModelExt
	{
		/// <summary>
		/// The version as a registration request carries it (no version: null).
		/// </summary>
		internal static AgentVersion ToServiceData(this VersionModel version) =>
			version == null ? null : new AgentVersion(version.Major, version.Minor, version.Patch, version.Revision);
	}
}
