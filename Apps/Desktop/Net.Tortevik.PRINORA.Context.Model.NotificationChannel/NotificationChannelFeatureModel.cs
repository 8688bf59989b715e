using System;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Defs.Lic;
using ContractLicenseType = PRINORA.Channel.Contract.DataContract.Enum.LicenseType;

namespace Net.Tortevik.PRINORA.Context.Model.NotificationChannel
{
	/// <summary>
	/// The licence feature of one notification channel (032 NotificationChannelsFeature): the lowest
	/// licence that allows it, and whether the licence the service holds does.
	/// </summary>
	public class NotificationChannelFeatureModel : ModelBase
	{
		private readonly Func<ContractLicenseType?> _licenseType;

		public NotificationChannelFeatureModel(NotificationChannelFeatureRecord record, Func<ContractLicenseType?> licenseType)
		{
			MinLicenseType = record.MinLicenseType;
			_licenseType = licenseType;
		}

		public LicenseType MinLicenseType { get; }

		/// <summary>The licence the service holds is at least <see cref="MinLicenseType"/> (none known: the free one).</summary>
		public bool IsAvailable => (sbyte)(_licenseType() ?? ContractLicenseType.Free) >= (sbyte)MinLicenseType;

		/// <summary>Tells the bindings that the licence changed.</summary>
		public void Refresh()
		{
			OnPropertyChanged(nameof(IsAvailable));
		}
	}
}
