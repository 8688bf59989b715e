using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Defs.AccountContent;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>A version of the application: major, minor, patch and revision.</summary>
	[DataContract]
	public class VersionInfo : AgentVersion
	{
		public VersionInfo()
		{
		}

		public VersionInfo(int majorVersion, int minorVersion, int patchVersion, int revisionVersion)
			: base(majorVersion, minorVersion, patchVersion, revisionVersion)
		{
		}

		public override string ToString()
		{
			return $"{MajorVersion}.{MinorVersion}.{PatchVersion}.{RevisionVersion}";
		}
	}
}
