using RestSharp.Deserializers;
using FenbeVex.NetFx.Serialization;

namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>
	/// Account details returned by account/info; field names follow the JSON keys in XmlName.
	/// </summary>
	public class AccountInfo : ResponseData
	{
		/// <summary>
		/// A URL for making a referral to Dropbox
		/// </summary>
		[XmlName("referral_link")]
		public string ReferralLink { get; set; }

        /// <summary>
        /// The user's display name
        /// </summary>
        [XmlName("display_name")]
		public string DisplayName { get; set; }

        /// <summary>
        /// The user's unique Dropbox ID
        /// </summary>
        [XmlName("uid")]
		public string Uid { get; set; }

		/// <summary>
		/// The user's two-letter country code, if available. Country codes are based on ISO 3166-1
		/// </summary>
		[XmlName("country")]
		public string Country { get; set; }

        /// <summary>
        /// Information about the user's storage quota
        /// </summary>
        [XmlName("quota_info")]
		[DeserializeAs(Content = true)]
		public QuotaInfo QuotaInfo { get; set; }
	}
}
