/*
 * Lists which notification channels each license tier unlocks: Discord from Free, and Slack,
 * MsTeams and custom webhooks from Lite. Items builds this list on its first read and then returns
 * the same collection. Double-checked locking on _syncRoot ensures that concurrent first reads
 * build it only once.
 */
using System.Collections.ObjectModel;

namespace Net.Tortevik.PRINORA.Defs.Lic
{
    public class NotificationChannelsFeature : IFeatureDescription
    {
        public NotificationChannelsFeature()
        {
            this._syncRoot = new object();
        }

        /// <summary>
        /// Volatile so that a thread reading it outside the lock sees a fully built collection.
        /// </summary>
        private volatile ReadOnlyCollection<NotificationChannelFeatureRecord> _items;
        private readonly object _syncRoot;
        public ReadOnlyCollection<NotificationChannelFeatureRecord> Items
        {
            get
            {
                if (this._items == null)
                {
                    lock (this._syncRoot)
                    {
                        // This second check stops a thread that waited on the lock from rebuilding
                        // a list that another thread has already set.
                        if (this._items == null)
                        {
                            this._items = new ReadOnlyCollection<NotificationChannelFeatureRecord>(new NotificationChannelFeatureRecord[]
                            {
                                new NotificationChannelFeatureRecord(NotificationChannelType.Discord, LicenseType.Free),
                                new NotificationChannelFeatureRecord(NotificationChannelType.Slack, LicenseType.Lite),
                                new NotificationChannelFeatureRecord(NotificationChannelType.MsTeams, LicenseType.Lite),
                                new NotificationChannelFeatureRecord(NotificationChannelType.CustomWebhook, LicenseType.Lite)
                            });
                        }
                    }

                }
                return this._items;
            }
        }
        public LicenseType MinLicenseType => LicenseType.Free;
    }
}
