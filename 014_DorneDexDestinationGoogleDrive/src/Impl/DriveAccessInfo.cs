/*
 * Holds the Google Drive credentials of a destination configuration: an optional token and a
 * nullable flag. DriveConnection uses that flag to choose between the stored token and the shared
 * OAuth2 token source. Both setters raise PropertyChanged only when the value really changes. The
 * XmlElement attributes fix the serialized element names.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using DorneDex.Destination.GoogleDrive.Annotations;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
    /// <summary>
    /// Представляет класс доступа к облачному диску
    /// </summary>
    public class DriveAccessInfo : IDestinationAccessInfo, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// In DriveConnection, null and false both mean a stored access token is used when one is
        /// present. Only true sends token requests to the shared token source.
        /// </summary>
        private bool? _singleToken;

        private TokenInfo _tokenInfo;

        #region Constructors
        public DriveAccessInfo()
        {
            
        }

        public DriveAccessInfo(TokenInfo tokenInfo)
            : this ()
        {
            _tokenInfo = tokenInfo;
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether SingleToken can be used
        /// </summary>
        [XmlElement("SingleToken")]
        public bool? SingleToken
        {
            get { return _singleToken; }
            set
            {
                if (_singleToken != value)
                {
                    _singleToken = value;
                    RaisePropertyChanged("SingleToken");
                }
            }
        }

        [XmlElement("TokenInfo", typeof(TokenInfo))]
        public TokenInfo TokenInfo
        {
            get { return _tokenInfo; }
            set
            {
                // The comparison is by reference. Assigning a distinct but equal TokenInfo still
                // raises the event, while changing the current instance in place raises nothing.
                if (!ReferenceEquals(_tokenInfo, value))
                {
                    _tokenInfo = value;
                    RaisePropertyChanged("TokenInfo");
                }
            }
        }
        #endregion Properties

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // The delegate is read once, so a concurrent unsubscribe cannot turn it null between
            // the check and the call.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged implementation
        #region ICloneable implementation

        /// <summary>
        /// Only the token is carried into the copy, as a clone of its own. The new instance starts
        /// with SingleToken null and no PropertyChanged subscribers, because it is built through a
        /// constructor.
        /// </summary>
        public object Clone()
        {
            var tokenInfo = TokenInfo;
            return tokenInfo != null
                ? new DriveAccessInfo(tokenInfo.Clone() as TokenInfo)
                : new DriveAccessInfo();
        }
        #endregion ICloneable implementation
    }
}
