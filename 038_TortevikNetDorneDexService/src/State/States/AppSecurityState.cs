/*
 * Stores three security switches as XML attributes: running system scripts, running DBMS scripts
 * and a synced flag. Each reads as false until set and raises OnPropertyChanged only when the
 * stored value changes.
 */
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public sealed class AppSecurityState : BaseState
    {
        /// <summary>
        /// Nullable backing fields tell never-assigned (null) apart from an explicit false, though
        /// the getters report both as false.
        /// </summary>
        private bool? _allowRunningSystemScripts;
        private bool? _allowRunningDBMSScripts;
        private bool? _isSynced;

        #region XML

        [XmlAttribute("AllowRunningSystemScripts")]
        [XmlDefaultValue(false)]
        public bool AllowRunningSystemScripts
        {
            get { return _allowRunningSystemScripts.GetValueOrDefault(false); }
            set
            {
                // The bool? field is compared with a bool, so the first assignment of false to a
                // null field counts as a change and notifies even though the getter already
                // returned false.
                if (_allowRunningSystemScripts != value)
                {
                    _allowRunningSystemScripts = value;
                    OnPropertyChanged(nameof(AllowRunningSystemScripts));
                }
            }
        }

        [XmlAttribute("AllowRunningDBMSScripts")]
        [XmlDefaultValue(false)]
        public bool AllowRunningDBMSScripts
        {
            get { return _allowRunningDBMSScripts.GetValueOrDefault(false); }
            set
            {
                if (_allowRunningDBMSScripts != value)
                {
                    _allowRunningDBMSScripts = value;
                    OnPropertyChanged(nameof(AllowRunningDBMSScripts));
                }
            }
        }

        [XmlAttribute("IsSynced")]
        [XmlDefaultValue(false)]
        public bool IsSynced
        {
            get { return _isSynced.GetValueOrDefault(false); }
            set
            {
                if (_isSynced != value)
                {
                    _isSynced = value;
                    OnPropertyChanged(nameof(IsSynced));
                }
            }
        }
        #endregion
    }
}
