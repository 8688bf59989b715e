using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Defs.AccountContent;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// Version of the product (of the service, or the highest the licence allows), as the local
	/// channels carry it. Written as "1.2.3", or "1.2.3.4" when there is a revision.
	/// </summary>
	[DataContract]
	public class ProductVersion : AgentVersion
	{
		public ProductVersion()
		{
		}

		public ProductVersion(int majorVersion, int minorVersion, int patchVersion, int revisionVersion)
			: base(majorVersion, minorVersion, patchVersion, revisionVersion)
		{
		}
	}
}
