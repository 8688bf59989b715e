/*
 * Converts ProductVersion to System.Version, and converts between ProductVersion and the service
 * AgentVersion, keeping the four parts in the same order.
 */
using System;
using ServiceAcc = Net.Tortevik.DorneDex.Defs.AccountContent;


namespace Net.Tortevik.DorneDex.Web.Client.Model.Ext
{
	public static class ProductVersionExt
	{
		public static Version ToVersion(this Defs.Model.ProductVersion productVersion, bool withoutRevision = false)
		{
			if (withoutRevision)
			{
				return new Version(productVersion.MajorVersion, productVersion.MinorVersion, productVersion.PatchVersion);
			}

			// System.Version throws ArgumentOutOfRangeException if any part is negative.
			return new Version(productVersion.MajorVersion, productVersion.MinorVersion, productVersion.PatchVersion, productVersion.RevisionVersion);

		}

		public static ServiceAcc.AgentVersion ToServiceModel(this Defs.Model.ProductVersion productVersion)
		{
			return new ServiceAcc.AgentVersion(productVersion.MajorVersion, productVersion.MinorVersion, productVersion.PatchVersion, productVersion.RevisionVersion);
		}
		public static Defs.Model.ProductVersion ToDataModel(this ServiceAcc.AgentVersion agentVersion)
		{
			return new Defs.Model.ProductVersion(agentVersion.MajorVersion, agentVersion.MinorVersion, agentVersion.PatchVersion, agentVersion.RevisionVersion);
		}
	}
}
