/*
 * Wraps one configuration of type T and calls DoSetConfiguration when a configuration is attached
 * and DoDropConfiguration when it is replaced. It also holds an IsSet flag that subclasses
 * maintain, with change notification, and a MaxFileSize that is null unless a subclass overrides
 * DoGetMaxFileSize.
 */
using System.ComponentModel;
using Net.Tortevik.DorneDex.Destination.Annotations;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public abstract class ConfigurationInfoBase<T> : IConfigurationInfo<T>, INotifyPropertyChanged where T : class, IConfiguration
    {
        private T _configuration;
        private bool _isSet;

        public T Configuration
        {
            get { return _configuration; }
            private set
            {
                // The comparison is by reference, so an equal but distinct configuration still
                // counts as a replacement. A null value only drops the old configuration and
                // attaches nothing.
                if (!ReferenceEquals(_configuration, value))
                {
                    if (_configuration != null)
                    {
                        DoDropConfiguration();
                    }

                    _configuration = value;

                    if (_configuration != null)
                    {
                        DoSetConfiguration(_configuration);
                    }
                }
            }
        }

        protected ConfigurationInfoBase(T configuration)
        {
            // This runs inside the base constructor, so an overriding DoSetConfiguration executes
            // before the subclass constructor body and cannot rely on fields set there.
            Configuration = configuration;
        }

        protected virtual void DoSetConfiguration(T configuration)
        {
        }

        protected virtual void DoDropConfiguration()
        {
        }

        public bool IsSet
        {
            get { return _isSet; }
            protected set
            {
                if (_isSet != value)
                {
                    _isSet = value;
                    RaisePropertyChanged("IsSet");
                }
            }
        }

        public long? MaxFileSize
        {
            // The value is recomputed on every read and never cached.
            get { return DoGetMaxFileSize(); }
        }

        protected virtual long? DoGetMaxFileSize()
        {
            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
