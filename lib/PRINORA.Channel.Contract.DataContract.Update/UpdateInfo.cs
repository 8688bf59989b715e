using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Update
{
	/// <summary>What an update check found: the latest version the licence allows, the latest there is, whether a backup runs now, and a message to show.</summary>
	[DataContract]
	public class UpdateInfo
	{
		[DataMember]
		public VersionInfo LastAllowedVersion { get; set; }

		[DataMember]
		public VersionInfo MaxVersion { get; set; }

		[DataMember]
		public bool ExistRunningJob { get; set; }

		[DataMember]
		public string Message { get; set; }
	}
}
