using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Defs.Lic;
using ContractLicenseType = PRINORA.Channel.Contract.DataContract.Enum.LicenseType;
using NotificationChannelType = PRINORA.Channel.Contract.DataContract.Notification.NotificationChannelType;

namespace Net.Tortevik.PRINORA.Context.Model.NotificationChannel
{
	/// <summary>
	/// The kinds of notification channel a job can get, each with its licence feature
	/// (NotificationChannelsFeature). <see cref="SelectNotificationChannelTypeCommand"/> takes the
	/// chosen kind as parameter; its listeners add the channel (or offer the upgrade when the
	/// licence does not allow it).
	/// </summary>
	public class NotificationChannelTypesModel : ModelBase
	{
		public NotificationChannelTypesModel(Func<ContractLicenseType?> licenseType)
		{
			Items = new ApplicationFeatures().NotificationChannels.Items
				.Select(x => new NotificationChannelTypeItemModel((NotificationChannelType)(byte)x.NotificationChannelType, new NotificationChannelFeatureModel(x, licenseType)))
				.OrderBy(x => x.NotificationChannelType.Value)
				.ToList();
			SelectNotificationChannelTypeCommand = CommandFactory.Create(p => { }, p => p is NotificationChannelTypeItemModel);
		}

		public IReadOnlyList<NotificationChannelTypeItemModel> Items { get; }

		public DelegateCommand SelectNotificationChannelTypeCommand { get; }

		/// <summary>Tells the items' bindings that the licence changed.</summary>
		public void Refresh()
		{
			foreach (var item in Items)
			{
				item.Feature.Refresh();
			}
		}
	}
}
