using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Defs.Model
{
	/// <summary>
	/// Version of the product (of the service, or the highest the licence allows), as the local
	/// channels carry it. Written as "1.2.3", or "1.2.3.4" when there is a revision.
	/// </summary>
	[DataContract]
	public class ProductVersion
	{
		public ProductVersion()
		{
		}

		public ProductVersion(int majorVersion, int minorVersion, int patchVersion, int revisionVersion)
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
			return RevisionVersion != 0
				? string.Format("{0}.{1}.{2}.{3}", MajorVersion, MinorVersion, PatchVersion, RevisionVersion)
				: string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, PatchVersion);
		}
	}
}
