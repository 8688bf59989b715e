using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Notification;

namespace Net.Tortevik.PRINORA.Context.Model.NotificationChannel
{
	/// <summary>A kind of notification channel the job page offers, with the licence feature that allows it.</summary>
	public class NotificationChannelTypeItemModel : ModelBase
	{
		public NotificationChannelTypeItemModel(NotificationChannelType notificationChannelType, NotificationChannelFeatureModel feature)
		{
			NotificationChannelType = EnumModel<NotificationChannelType>.GetInstanse(notificationChannelType);
			Feature = feature;
		}

		public EnumModel<NotificationChannelType> NotificationChannelType { get; }

		public NotificationChannelFeatureModel Feature { get; }
	}
}
