/*
 * Holds the account id and application key for a B2 destination, serialized as XML attributes of
 * the same names. Each setter stores a changed value and raises PropertyChanged with the property
 * name; an equal value is ignored, so no event fires. Clone produces a separate instance with the
 * same two strings, so editing a copy leaves the original and its listeners untouched.
 */
using System;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Annotations;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeAccessInfo:IDestinationAccessInfo, System.ComponentModel.INotifyPropertyChanged, ICloneable
    {
        private string _accountId;
        private string _applicationKey;

        public BackBlazeAccessInfo()
        {}

        /// <summary>
        /// Writes the fields directly instead of going through the setters, so building an
        /// instance, including through Clone, raises no PropertyChanged.
        /// </summary>
        public BackBlazeAccessInfo(string accountId, string applicationKey)
            : this()
        {
            _accountId = accountId;
            _applicationKey = applicationKey;
        }

        [XmlAttribute("AccountId")]
        public string AccountId
        {
            get => _accountId;
            set
            {
                if (_accountId != value)
                {
                    _accountId = value;
                    RaisePropertyChanged(nameof(AccountId));
                }
            }
        }

        [XmlAttribute("ApplicationKey")]
        public string ApplicationKey
        {
            get => _applicationKey;
            set
            {
                if (_applicationKey != value)
                {
                    _applicationKey = value;
                    RaisePropertyChanged(nameof(ApplicationKey));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public object Clone()
        {
            return new BackBlazeAccessInfo(_accountId, _applicationKey);
        }
    }
}
