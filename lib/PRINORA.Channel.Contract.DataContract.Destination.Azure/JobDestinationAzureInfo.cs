using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Azure
{
	/// <summary>An Azure Storage destination: the account and the container's settings.</summary>
	[DataContract]
	public class JobDestinationAzureInfo : BaseJobDestintionInfo
	{
		[DataMember]
		public AzureAccessInfo AzureAccessInfo { get; set; }

		[DataMember]
		public AzureSettingsInfo AzureSettingsInfo { get; set; }
	}
}
