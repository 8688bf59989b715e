/*
 * Four-part version number that serializes as a data contract and prints as dotted text.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.AccountContent
{
	[DataContract]
	public class AgentVersion
	{
		/// <summary>
		/// Leaves all four parts at zero, which ToString prints as 0.0.0.
		/// </summary>
		public AgentVersion()
		{
		}

		public AgentVersion(int majorVersion, int minorVersion, int patchVersion, int revisionVersion)
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
			PatchVersion = patchVersion;
			RevisionVersion = revisionVersion;
		}

		[DataMember]
		public int MajorVersion { get; set; }

		[DataMember]
		public int MinorVersion { get; set; }

		[DataMember]
		public int PatchVersion { get; set; }

		[DataMember]
		public int RevisionVersion { get; set; }

		public override string ToString()
		{
			if (RevisionVersion != 0)
			{
				return string.Format("{0}.{1}.{2}.{3}", MajorVersion, MinorVersion, PatchVersion, RevisionVersion);
			}
			else
			{
				return string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, PatchVersion);
			}
		}
	}
}
