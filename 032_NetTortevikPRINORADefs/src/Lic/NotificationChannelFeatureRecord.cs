/*
 * Immutable pair of a notification channel and the lowest license type that enables it, both set
 * once through the constructor.
 */
namespace Net.Tortevik.PRINORA.Defs.Lic
{
    public class NotificationChannelFeatureRecord : IFeatureDescription
    {
        public NotificationChannelFeatureRecord(NotificationChannelType notificationChannelType, LicenseType minLicenseType)
        {
            this.NotificationChannelType = notificationChannelType;
            this.MinLicenseType = minLicenseType;
        }

        public NotificationChannelType NotificationChannelType { get; }

        public LicenseType MinLicenseType { get; }
    }
}
