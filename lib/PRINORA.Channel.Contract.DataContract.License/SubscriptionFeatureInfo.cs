using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;

namespace PRINORA.Channel.Contract.DataContract.License
{
	/// <summary>How one feature stands under the user's subscription, as the web service said, and the texts the desktop app shows for it.</summary>
	[DataContract]
	public class SubscriptionFeatureInfo
	{
		[DataMember]
		public PrinoraSubscriptionFeatureState FeatureState { get; set; }

		[DataMember]
		public string ErrorMessage { get; set; }

		[DataMember]
		public string UpgradeText { get; set; }

		[DataMember]
		public string UpgradeUrl { get; set; }

		[DataMember]
		public bool IsActiveByDefault { get; set; }
	}
}
