/*
 * Holds agent-wide settings: a temp folder, an SSH tunnel type, upload-speed tracing, down alerts
 * and their e-mail recipients, statistic upload and an app password. Each is an XML attribute
 * whose setter notifies only on change. The copy constructor duplicates another instance by
 * reflection over its public properties and then forces the temp folder to the given value.
 * Because of this, any new property with a getter and setter is copied without extra code.
 */
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Network.SSH;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    /// <summary>
    /// PRINORA agent common settings
    /// </summary>
    public class PrinoraAgentSettingsState : BaseState
    {
        public PrinoraAgentSettingsState()
        {
            // Upload statistics start on in every instance, including those built by the copy
            // constructor, which chains here first.
            _isActiveUploadStatistic = true;
        }

        /// <summary>
        /// A copy of <paramref name="source"/> (the defaults when null) with the folder for
        /// temporary files the app options set.
        /// </summary>
        public PrinoraAgentSettingsState(PrinoraAgentSettingsState source, string defaultTempFolder)
            : this()
        {
            // With a null source nothing is copied, so only the defaults and the temp folder below
            // apply.
            if (source != null)
            {
                // Type.GetProperties returns the public properties, inherited ones included, so
                // qualifying public properties of BaseState are copied as well.
                foreach (var property in typeof(PrinoraAgentSettingsState).GetProperties())
                {
                    // Read-only, write-only and indexed properties are skipped, because GetValue
                    // or SetValue would fail on them or need index arguments. Each SetValue goes
                    // through the public setter, so every differing value raises OnPropertyChanged
                    // on the new instance.
                    if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                        property.SetValue(this, property.GetValue(source));
                }
            }
            // Assigned after the copy, so the argument always replaces the source's folder, even
            // when defaultTempFolder is null.
            DefaultTempFolder = defaultTempFolder;
        }

        private string _defaultTempFolder;
        [XmlAttribute("DefaultTempFolder")]
        public string DefaultTempFolder
        {
            get { return _defaultTempFolder; }
            set
            {
                if (_defaultTempFolder != value)
                {
                    _defaultTempFolder = value;
                    OnPropertyChanged(nameof(DefaultTempFolder));
                }
            }
        }

        /// <summary>
        /// Enum field that keeps the enum's zero value until a setter or the copy constructor
        /// assigns it.
        /// </summary>
        private SshTunnelType _SshTunelType;
        [XmlAttribute("SshTunelType")]
        public SshTunnelType SshTunelType
        {
            get { return _SshTunelType; }
            set
            {
                if (_SshTunelType != value)
                {
                    _SshTunelType = value;
                    OnPropertyChanged(nameof(SshTunelType));
                }
            }
        }

        private bool _IsTraceUploadSpeed;
        [XmlAttribute("IsTraceUploadSpeed")]
        public bool IsTraceUploadSpeed
        {
            get { return _IsTraceUploadSpeed; }
            set
            {
                if (_IsTraceUploadSpeed != value)
                {
                    _IsTraceUploadSpeed = value;
                    OnPropertyChanged(nameof(IsTraceUploadSpeed));
                }
            }
        }

        private bool _isActiveDownAlert;
        [XmlAttribute("IsActiveDownAlert")]
        public bool IsActiveDownAlert
        {
            get { return _isActiveDownAlert; }
            set
            {
                if (_isActiveDownAlert != value)
                {
                    _isActiveDownAlert = value;
                    OnPropertyChanged(nameof(IsActiveDownAlert));
                }
            }
        }

        private bool _isActiveUploadStatistic;
        [XmlAttribute("IsActiveUploadStatistic")]
        public bool IsActiveUploadStatistic
        {
            get { return _isActiveUploadStatistic; }
            set
            {
                if (_isActiveUploadStatistic != value)
                {
                    _isActiveUploadStatistic = value;
                    OnPropertyChanged(nameof(IsActiveUploadStatistic));
                }
            }
        }

        /// <summary>
        /// Held as one string; this class does no splitting or checking of the addresses.
        /// </summary>
        private string _emailsForDownAlert;
        [XmlAttribute("EmailsForDownAlert")]
        public string EmailsForDownAlert
        {
            get { return _emailsForDownAlert; }
            set
            {
                if (_emailsForDownAlert != value)
                {
                    _emailsForDownAlert = value;
                    OnPropertyChanged(nameof(EmailsForDownAlert));
                }
            }
        }

        private bool _isAppPasswordEnabled;
        [XmlAttribute("IsAppPasswordEnabled")]
        public bool IsAppPasswordEnabled
        {
            get { return _isAppPasswordEnabled; }
            set
            {
                if (_isAppPasswordEnabled != value)
                {
                    _isAppPasswordEnabled = value;
                    OnPropertyChanged(nameof(IsAppPasswordEnabled));
                }
            }
        }

        private string _appPassword;
        [XmlAttribute("AppPassword")]
        public string AppPassword
        {
            get { return _appPassword; }
            set
            {
                if (_appPassword != value)
                {
                    _appPassword = value;
                    OnPropertyChanged(nameof(AppPassword));
                }
            }
        }
    }
}
