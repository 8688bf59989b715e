/*
 * Configuration for a B2 destination that keeps the bucket name and access info. It also acts as
 * the factory for the configuration info, destination, presenter and fresh instances that the base
 * class requests. AccessInfo is created lazily under a lock, and both properties raise
 * PropertyChanged only when the value actually changes.
 */
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeConfiguration : ConfigurationBase
    {
        private readonly object _syncRoot;
        private volatile IDestinationAccessInfo _accessInfo;

        public BackBlazeConfiguration()
        {
            _syncRoot = new object();
        }

        public override short DestinationTypeId => 10;

        public override IDestinationAccessInfo AccessInfo
        {
            get
            {
                // Double-checked creation: the volatile read skips the lock once a value exists,
                // and the ?? inside the lock stops two racing threads from each creating an
                // instance. After AccessInfo is set to null, the next read creates a fresh empty
                // one.
                if (_accessInfo == null)
                {
                    lock (_syncRoot)
                    {
                        _accessInfo = _accessInfo ?? new BackBlazeAccessInfo();
                    }
                }

                return _accessInfo;
            }

            set
            {
                // Only null or a BackBlazeAccessInfo is accepted; any other implementation is
                // ignored with no error and no event.
                if (value == null || value is BackBlazeAccessInfo)
                {
                    if (!ReferenceEquals(_accessInfo, value))
                    {
                        lock (_syncRoot)
                        {
                            if (!ReferenceEquals(_accessInfo, value))
                            {
                                _accessInfo = value;
                                RaisePropertyChanged(nameof(AccessInfo));
                            }
                        }
                    }
                }
            }
        }

        private string _bucketName;

        [XmlAttribute("BucketName")]
        public string BucketName
        {
            get => _bucketName;
            set
            {
                if (_bucketName != value)
                {
                    _bucketName = value;
                    RaisePropertyChanged(nameof(BucketName));
                }
            }
        }

        protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
        {
            return new BackBlazeConfigurationInfo(this);
        }

        protected override IDestination DoCreateDestination()
        {
            return new BackBlazeDestination(this);
        }

        protected override IConfiguration DoCreateInstance()
        {
            return new BackBlazeConfiguration();
        }

        protected override void DoCopyTo(IConfiguration value)
        {
            // Only BucketName is copied here, and a target of another type is left unchanged.
            if(value is BackBlazeConfiguration copyToInfo)
            {
                copyToInfo.BucketName = BucketName;
            }
        }

        protected override IConfigurationPresenter DoCreateConfigurationPresenter()
        {
            return new BackBlazeConfigurationPresenter(this);
        }
    }
}
