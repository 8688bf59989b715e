using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination.Azure
{
	/// <summary>The storage account of an Azure destination.</summary>
	[DataContract]
	public class AzureAccessInfo
	{
		[DataMember]
		public string AccountName { get; set; }

		[DataMember]
		public string AccountKey { get; set; }
	}
}
