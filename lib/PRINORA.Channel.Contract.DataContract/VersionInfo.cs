using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>A version of the application: major, minor, patch and revision.</summary>
	[DataContract]
	public class VersionInfo
	{
		public VersionInfo()
		{
		}

		public VersionInfo(int majorVersion, int minorVersion, int patchVersion, int revisionVersion)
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
			return $"{MajorVersion}.{MinorVersion}.{PatchVersion}.{RevisionVersion}";
		}
	}
}
