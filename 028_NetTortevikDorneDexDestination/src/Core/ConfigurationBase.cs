/*
 * Serves as the base for destination configurations. It keeps an id, a name and a version that
 * raise PropertyChanged only when their values change. It lazily builds one configuration info
 * object and one presenter through subclass factories, using double-checked locking on a shared
 * lock object. Destinations come from DoCreateDestination, and InitializeDestination is raised
 * before the new instance is returned. Cloning asks the subclass for a blank instance, copies the
 * base fields and a clone of AccessInfo into it, and then lets DoCopyTo copy the subclass fields.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Annotations;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public abstract class ConfigurationBase : IConfiguration, INotifyPropertyChanged, ICloneable
    {
        private DestinationId _destinationId;
        private string _name;
        private int _version;
        /// <summary>
        /// Both lazy fields are volatile so that the unlocked first read in each getter sees a
        /// reference that was fully published by the thread that created it under the lock.
        /// </summary>
        private volatile IConfigurationInfo<IConfiguration> _configurationInfo;
        private volatile IConfigurationPresenter _configurationPresenter;
        /// <summary>
        /// This one lock object guards both lazy properties, so building the info object and
        /// building the presenter never run at the same time.
        /// </summary>
        private readonly object _syncRoot;

        public abstract short DestinationTypeId { get; }

        public DestinationId Id
        {
            get { return _destinationId; }
            set
            {
                // Because of this comparison, assigning the value the property already holds
                // raises no PropertyChanged event.
                if (_destinationId != value)
                {
                    _destinationId = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public int Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    RaisePropertyChanged("Version");
                }
            }
        }

        public abstract IDestinationAccessInfo AccessInfo { get; set; }

        public IConfigurationInfo<IConfiguration> ConfigurationInfo
        {
            get
            {
                // The outer check skips the lock once the value exists, and the inner check stops
                // a second thread from calling the factory again. If DoCreateConfigurationInfo
                // returns null, the next read calls it again.
                if (_configurationInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_configurationInfo == null)
                        {
                            _configurationInfo = DoCreateConfigurationInfo();
                        }
                    }
                }
                return _configurationInfo;
            }
        }

        protected abstract IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo();

        public IDestination CreateDestination()
        {
            IDestination destinationInstance = DoCreateDestination();
            // Handlers see the new destination before the caller gets it. If a handler throws, the
            // exception propagates and the instance is not returned.
            RaiseInitializeDestination(destinationInstance);
            return destinationInstance;
        }

        protected abstract IDestination DoCreateDestination();

        public event EventHandler<DestinationEventArgs> InitializeDestination;
        protected void RaiseInitializeDestination(IDestination destination)
        {
            // When no handler is subscribed, nothing is raised.
            InitializeDestination?.Invoke(this, new DestinationEventArgs(destination));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Clone()
        {
            // DoCreateInstance has to return the subclass's own type so that DoCopyTo can fill in
            // that subclass's fields.
            IConfiguration instance = DoCreateInstance();
            CopyTo(instance);
            return instance;
        }

        protected abstract IConfiguration DoCreateInstance();

        private void CopyTo(IConfiguration value)
        {
            // These writes go through the target's setters, so the clone raises PropertyChanged
            // for each value that differs from its own.
            value.Id = this.Id;
            value.Name = this.Name;
            value.Version = this.Version;
            // AccessInfo is cloned rather than shared, so it must not be null here. If its Clone
            // result is not an IDestinationAccessInfo, the cast leaves the copy's AccessInfo null.
            value.AccessInfo = this.AccessInfo.Clone() as IDestinationAccessInfo;
            // DoCopyTo runs last, so subclasses can rely on the base fields already being set on
            // the target.
            DoCopyTo(value);
        }

        protected abstract void DoCopyTo(IConfiguration value);

        protected ConfigurationBase()
        {
            _syncRoot = new object();
        }

        public IConfigurationPresenter ConfigurationPresenter
        {
            get
            {
                if (_configurationPresenter == null)
                {
                    lock (_syncRoot)
                    {
                        if (_configurationPresenter == null)
                        {
                            _configurationPresenter = DoCreateConfigurationPresenter();
                        }
                    }
                }
                return _configurationPresenter;
            }
        }

        protected abstract IConfigurationPresenter DoCreateConfigurationPresenter();
    }
}
