using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.License
{
	/// <summary>The web addresses the desktop app offers around the licence: buy, renew, download the newest allowed version, support.</summary>
	[DataContract]
	public class LicenseEndpointInfo
	{
		[DataMember]
		public string PurchaseLicenseUrl { get; set; }

		[DataMember]
		public string RenewSubscriptionUrl { get; set; }

		[DataMember]
		public string DownloadMaxAllowedVersionUrl { get; set; }

		[DataMember]
		public string SuppurtUrl { get; set; }
	}
}
