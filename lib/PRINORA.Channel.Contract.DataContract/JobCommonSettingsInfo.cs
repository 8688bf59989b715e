using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract
{
	/// <summary>The settings all jobs share: the folder for temporary files.</summary>
	[DataContract]
	public class JobCommonSettingsInfo
	{
		[DataMember]
		public string TempFolder { get; set; }
	}
}
