using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Azure
{
	/// <summary>The container of an Azure destination, its endpoint suffix, and how many uploads run at once.</summary>
	[DataContract]
	public class AzureSettingsInfo
	{
		[DataMember]
		public string Container { get; set; }

		[DataMember]
		public int MaxConcurrentUploads { get; set; }

		[DataMember]
		public bool UseCustomEndpointSuffix { get; set; }

		[DataMember]
		public string CustomEndpointSuffix { get; set; }
	}
}
