/*
 * Holds the user name and password for a folder destination as XML attributes, with the password
 * also marked by XmlEncryption. Each setter raises PropertyChanged only when the value really
 * changes, so listeners get one event per change. Clone copies both strings into a new instance
 * that has no subscribers.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Folder {
    /// <summary>
    /// innerStorageBase:FolderAccessInfo
    /// </summary>
    public class FolderAccessInfo : IDestinationAccessInfo, INotifyPropertyChanged, ICloneable {
        private string _userName;

        private string _password;

        public FolderAccessInfo() { }

        /// <summary>
        /// Assigns the fields directly, so building an instance with values raises no
        /// PropertyChanged.
        /// </summary>
        public FolderAccessInfo(String userName, String password) : this() {
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        [XmlAttribute("UserName")]
        public string UserName {
            get { return _userName; }
            set {
                if (_userName != value) {
                    _userName = value;
                    RaisePropertyChanged(nameof(UserName));
                }
            }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        [XmlAttribute("Password")]
        [XmlEncryption("Password")]
        public string Password {
            get { return _password; }
            set {
                if (_password != value) {
                    _password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        protected void RaisePropertyChanged(string propertyName) {
            // Copies the event to a local so that a handler removed between the null check and the
            // call cannot lead to invoking null.
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public object Clone() {
            return new FolderAccessInfo(UserName, Password);
        }

        public override String ToString() {
            // Writes the password's hash code instead of its text. A null password leaves the
            // quotes empty, e.g. UserName:"u"; Password.Hash:"".
            return $"{nameof(UserName)}:\"{UserName}\"; {nameof(Password)}.Hash:\"{Password?.GetHashCode()}\"";
        }

        #endregion
    }
}
