using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>The settings all jobs share: the folder for temporary files (and whether 7-Zip is there).</summary>
	[DataContract]
	public class JobCommonSettingsInfo
	{
		[DataMember]
		public string TempFolder { get; set; }

		/// <summary>Whether 7-Zip is installed on the service's machine (the job page offers its
		/// strongest compression only then); the service fills it, the app does not save it.</summary>
		[DataMember]
		public bool IsInstalled7Zip { get; set; }
	}
}
