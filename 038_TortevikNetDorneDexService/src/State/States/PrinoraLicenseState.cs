/*
 * Keeps license and subscription data as observable state: license type, key and id, change and
 * expiry dates, a validation timeout, details of a rejected request, purchase and renewal links,
 * and several feature objects. Setters store a value only when it differs and then call
 * OnPropertyChanged; value types and strings compare by value, and object-valued properties
 * compare by reference. The two link properties hold Base64 text, and matching Decode properties
 * convert to and from readable strings. The feature objects and account info are created on first
 * read under SyncRoot, so their getters never return null.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using NLog;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Defs.Model;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using Net.Tortevik.PRINORA.Defs.Lic;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public class PrinoraLicenseState : BaseState
    {
        private LicenseType _licenseType;
        private DateTime? _LicenseChangeDate;
        private long? _licenseId;
        private string _LicenseKey;
        private int? _licenseValidationTimeout;
        private ProductVersion _maxAllowedVersion;
        private DateTime? _badRequestDate;
        private string _badRequestMessage;
        private LicenseType? _oldLicenseType;
        private bool _alert;
        private DateTime? _actualDate;
        private DateTime? _lastChangeDate;
        private DateTime? _stopTrialDate;
        private DateTime? _stopSubscriptionsDate;
        private string _purchaseLicenseUrl;
        private string _renewSubscriptionUrl;
        private string _downloadMaxAllowedVersionUrl;
        /// <summary>
        /// Volatile so that a reference written by a lazy getter under SyncRoot is seen by threads
        /// that test it without taking the lock; the web log and down alert fields use the same
        /// pattern.
        /// </summary>
        private volatile PrinoraSubscriptionFeature _emailNotificationFeature;
        private volatile PrinoraSubscriptionFeature _webLogFeature;
        private string _webLogUri;
        private bool? _OnlyStableVersion;
        private bool? _NeedForceUpdate;
        private PrinoraAccountInfo _AccountInfo;
        private volatile PrinoraDownAlertFeature _downAlertConfiguration;
        private bool? _AllowUploadStatistic;
        private bool _AllowKnowleadgeBaseUrl;
        /// <summary>
        /// Lock shared by the four lazy getters and the AccountInfo setter, one per instance.
        /// </summary>
        protected readonly object SyncRoot;

        public PrinoraLicenseState()
        {
            // Created before any property can be read, so the lazy getters always have an object
            // to lock on.
            SyncRoot = new object();
        }

        [XmlAttribute("LicenseType")]
        public LicenseType LicenseType
        {
            get { return _licenseType; }
            set
            {
                // Enum values compare by value, so assigning the current type again raises no
                // notification.
                if (_licenseType != value)
                {
                    _licenseType = value;
                    OnPropertyChanged(nameof(LicenseType));
                }
            }
        }

        [XmlAttribute("LicenseChangeDate")]
        public DateTime? LicenseChangeDate
        {
            get { return _LicenseChangeDate; }
            set
            {
                // Lifted comparison on DateTime?: null against null is equal and null against a
                // date is a change, so clearing a stored date notifies once and clearing it again
                // does nothing.
                if (_LicenseChangeDate != value)
                {
                    _LicenseChangeDate = value;
                    OnPropertyChanged(nameof(LicenseChangeDate));
                }
            }
        }

        [XmlAttribute("LicenseId")]
        public long? LicenseId
        {
            get { return _licenseId; }
            set
            {
                if (_licenseId != value)
                {
                    _licenseId = value;
                    OnPropertyChanged(nameof(LicenseId));
                }
            }
        }

        [XmlAttribute("LicenseKey")]
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set
            {
                // String != compares contents, so assigning an equal key held in a different
                // string object does not notify.
                if (_LicenseKey != value)
                {
                    _LicenseKey = value;
                    OnPropertyChanged(nameof(LicenseKey));
                }
            }
        }

        [XmlAttribute("LicenseValidationTimeout")]
        public int? LicenseValidationTimeout
        {
            get { return _licenseValidationTimeout; }
            set
            {
                // Null is stored and returned as is; this class substitutes no default timeout.
                if (_licenseValidationTimeout != value)
                {
                    _licenseValidationTimeout = value;
                    OnPropertyChanged(nameof(LicenseValidationTimeout));
                }
            }
        }

        [XmlElement("MaxAllowedVersion")]
        public ProductVersion MaxAllowedVersion
        {
            get { return _maxAllowedVersion; }
            set
            {
                // Reference comparison: a distinct ProductVersion instance with the same contents
                // still counts as a change and notifies, while reassigning the same instance does
                // not.
                if (ReferenceEquals(_maxAllowedVersion, value) == false)
                {
                    _maxAllowedVersion = value;
                    OnPropertyChanged(nameof(MaxAllowedVersion));
                }
            }
        }

        #region Bad request (rejected by server)

        /// <summary>
        /// Date of the last rejection; it is compared and notified like the other nullable dates.
        /// </summary>
        [XmlAttribute("BadRequestDate")]
        public DateTime? BadRequestDate
        {
            get { return _badRequestDate; }
            set
            {
                if (_badRequestDate != value)
                {
                    _badRequestDate = value;
                    OnPropertyChanged(nameof(BadRequestDate));
                }
            }
        }

        [XmlAttribute("BadRequestMessage")]
        public string BadRequestMessage
        {
            get { return _badRequestMessage; }
            set
            {
                if (_badRequestMessage != value)
                {
                    _badRequestMessage = value;
                    OnPropertyChanged(nameof(BadRequestMessage));
                }
            }
        }

        /// <summary>
        /// Exposed and serialized under the BadLicenseType name, while the field is named
        /// _oldLicenseType.
        /// </summary>
        [XmlAttribute("BadLicenseType")]
        public LicenseType? BadLicenseType
        {
            get { return _oldLicenseType; }
            set
            {
                if (_oldLicenseType != value)
                {
                    _oldLicenseType = value;
                    OnPropertyChanged(nameof(BadLicenseType));
                }
            }
        }
        #endregion 

        [XmlAttribute("Alert")]
        public bool Alert
        {
            get { return _alert; }
            set
            {
                // Plain bool, so assigning false to a new instance is not a change and raises
                // nothing.
                if (_alert != value)
                {
                    _alert = value;
                    OnPropertyChanged(nameof(Alert));
                }
            }
        }

        [XmlAttribute("ActualDate")]
        public DateTime? ActualDate
        {
            get { return _actualDate; }
            set
            {
                if (_actualDate != value)
                {
                    _actualDate = value;
                    OnPropertyChanged(nameof(ActualDate));
                }
            }
        }

        /// <summary>
        /// Obsolete with error set to true, so any source that references this property fails to
        /// compile; the property and its field stay in the type.
        /// </summary>
        [XmlAttribute("LastChangeDate")]
        [Obsolete("Use actual date", true)]
        public DateTime? LastChangeDate
        {
            get { return _lastChangeDate; }
            set
            {
                if (_lastChangeDate != value)
                {
                    _lastChangeDate = value;
                    OnPropertyChanged(nameof(LastChangeDate));
                }
            }
        }

        [XmlAttribute("StopTrialDate")]
        public DateTime? StopTrialDate
        {
            get { return _stopTrialDate; }
            set
            {
                // Null versus a date notifies here too, as with every nullable date in this class.
                if (_stopTrialDate != value)
                {
                    _stopTrialDate = value;
                    OnPropertyChanged(nameof(StopTrialDate));
                }
            }
        }

        [XmlAttribute("StopSubscriptionsDate")]
        public DateTime? StopSubscriptionsDate
        {
            get { return _stopSubscriptionsDate; }
            set
            {
                if (_stopSubscriptionsDate != value)
                {
                    _stopSubscriptionsDate = value;
                    OnPropertyChanged(nameof(StopSubscriptionsDate));
                }
            }
        }

        /// <summary>
        /// Readable form of PurchaseLicenseUrl, which holds Base64 of UTF-16 little-endian bytes;
        /// it has no XML attribute of its own.
        /// </summary>
        public string PurchaseLicenseUrlDecode
        {
            get
            {
                // A null stored value and text that is not valid Base64 both throw here and end up
                // in the catch block.
                try { return Encoding.Unicode.GetString(Convert.FromBase64String(PurchaseLicenseUrl)); }
                catch(Exception e)
                {
                    // The logger is fetched only on failure; the entry includes the raw stored
                    // value, and the getter returns an empty string rather than throwing.
                    var logger =LogManager.GetCurrentClassLogger();
                    logger.Error(e, "{0}. Error decode PurchaseLicenseUrl: {1}.", nameof(PurchaseLicenseUrlDecode), PurchaseLicenseUrl );
                    return string.Empty;
                }
            }
            set
            {
                // Example: setting "ab" gives bytes 61 00 62 00 and stores "YQBiAA==". The
                // notification is raised for PurchaseLicenseUrl, not for this property, and a null
                // value throws from GetBytes.
                PurchaseLicenseUrl = Convert.ToBase64String(Encoding.Unicode.GetBytes(value));
            }
        }

        [XmlAttribute("PurchaseLicenseUrl")]
        public string PurchaseLicenseUrl
        {
            get { return _purchaseLicenseUrl; }
            set
            {
                if (_purchaseLicenseUrl != value)
                {
                    _purchaseLicenseUrl = value;
                    OnPropertyChanged(nameof(PurchaseLicenseUrl));
                }
            }
        }

        public string RenewSubscriptionUrlDecode
        {
            get
            {
                // Same decoding as PurchaseLicenseUrlDecode: a null or malformed stored value is
                // logged and yields an empty string.
                try { return Encoding.Unicode.GetString(Convert.FromBase64String(RenewSubscriptionUrl)); }
                catch (Exception e)
                {
                    var logger = LogManager.GetCurrentClassLogger();
                    logger.Error(e, "{0}. Error decode RenewSubscriptionUrl: {1}.", nameof(RenewSubscriptionUrlDecode), RenewSubscriptionUrl);
                    return string.Empty;
                }
            }
            set
            {
                // Encodes through the RenewSubscriptionUrl setter, so only that property's
                // notification fires.
                RenewSubscriptionUrl = Convert.ToBase64String(Encoding.Unicode.GetBytes(value));
            }
        }
        [XmlAttribute("RenewSubscriptionUrl")]
        public string RenewSubscriptionUrl
        {
            get { return _renewSubscriptionUrl; }
            set
            {
                if (_renewSubscriptionUrl != value)
                {
                    _renewSubscriptionUrl = value;
                    OnPropertyChanged(nameof(RenewSubscriptionUrl));
                }
            }
        }

        [XmlAttribute("DownloadMaxAllowedVersionUrl")]
        public string DownloadMaxAllowedVersionUrl
        {
            get { return _downloadMaxAllowedVersionUrl; }
            // Stored as given; unlike the purchase and renewal links, it has no Decode companion
            // in this class.
            set
            {
                if (_downloadMaxAllowedVersionUrl != value)
                {
                    _downloadMaxAllowedVersionUrl = value;
                    OnPropertyChanged(nameof(DownloadMaxAllowedVersionUrl));
                }
            }
        }

        [XmlElement("EmailNotificationFeature")]
        public PrinoraSubscriptionFeature EmailNotificationFeature
        {
            // double check lock... :-(
            get
            {
                // The outer test avoids the lock once the object exists; the inner test, under the
                // lock, keeps two racing threads from each creating an instance.
                if (_emailNotificationFeature == null)
                {
                    lock (SyncRoot)
                    {
                        if (_emailNotificationFeature == null)
                        {
                            // Written straight to the field, so lazy creation raises no change
                            // notification.
                            _emailNotificationFeature = new PrinoraSubscriptionFeature();
                        }
                    }
                }
                return _emailNotificationFeature;
            }
            set
            {
                // Null may be assigned; the next read then replaces it with a new default object
                // without notifying.
                if (ReferenceEquals(_emailNotificationFeature, value) == false)
                {
                    _emailNotificationFeature = value;
                    OnPropertyChanged(nameof(EmailNotificationFeature));
                }
            }
        }

        /// <summary>
        /// Same lazy, never-null pattern as EmailNotificationFeature, with its own field.
        /// </summary>
        [XmlElement("WebLogFeature")]
        public PrinoraSubscriptionFeature WebLogFeature
        {
            // double check lock... :-(
            get
            {
                if (_webLogFeature == null)
                {
                    lock (SyncRoot)
                    {
                        if (_webLogFeature == null)
                        {
                            _webLogFeature = new PrinoraSubscriptionFeature();
                        }
                    }
                }
                return _webLogFeature;
            }
            set
            {
                if (ReferenceEquals(_webLogFeature, value) == false)
                {
                    _webLogFeature = value;
                    OnPropertyChanged(nameof(WebLogFeature));
                }
            }
        }

        /// <summary>
        /// Plain string, unlike the encoded links: stored and returned as given.
        /// </summary>
        [XmlAttribute("WebLogUri")]
        public string WebLogUri
        {
            get { return _webLogUri; }
            set
            {
                if (_webLogUri != value)
                {
                    _webLogUri = value;
                    OnPropertyChanged(nameof(WebLogUri));
                }
            }
        }

        public bool? OnlyStableVersion
        {
            get { return _OnlyStableVersion; }
            set
            {
                if (_OnlyStableVersion != value)
                {
                    _OnlyStableVersion = value;
                    OnPropertyChanged(nameof(OnlyStableVersion));
                }
            }
        }

        public bool? NeedForceUpdate
        {
            get { return _NeedForceUpdate; }
            set
            {
                if (_NeedForceUpdate != value)
                {
                    _NeedForceUpdate = value;
                    OnPropertyChanged(nameof(NeedForceUpdate));
                }
            }
        }

        public PrinoraAccountInfo AccountInfo
        {
            // double check lock... :-(
            get
            {
                // Same double-checked creation as the feature getters, under the same lock.
                if (_AccountInfo == null)
                {
                    lock (SyncRoot)
                    {
                        if (_AccountInfo == null)
                        {
                            _AccountInfo = new PrinoraAccountInfo();
                        }
                    }
                }
                return _AccountInfo;
            }
            set
            {
                if (ReferenceEquals(_AccountInfo, value) == false)
                {
                    // Unlike the other setters, this one holds SyncRoot and notifies before
                    // storing, so a handler that reads AccountInfo during the notification gets
                    // the previous instance. The lock is reentrant for the calling thread, so that
                    // read does not block, while lazy creation on other threads waits until the
                    // assignment is done.
                    lock (SyncRoot)
                    {
                        OnPropertyChanged(nameof(AccountInfo));
                        _AccountInfo = value;
                    }
                }
            }
        }

        [XmlElement("DownAlertFeature")]
        public PrinoraDownAlertFeature DownAlertFeature
        {
            // double check lock... :-(
            get
            {
                // Same double-checked creation, giving a default PrinoraDownAlertFeature when none
                // is stored.
                if (_downAlertConfiguration == null)
                {
                    lock (SyncRoot)
                    {
                        if (_downAlertConfiguration == null)
                        {
                            _downAlertConfiguration = new PrinoraDownAlertFeature();
                        }
                    }
                }
                return _downAlertConfiguration;
            }
            set
            {
                if (ReferenceEquals(_downAlertConfiguration, value) == false)
                {
                    _downAlertConfiguration = value;
                    OnPropertyChanged(nameof(DownAlertFeature));
                }
            }
        }

        [XmlAttribute("AllowUploadStatistic")]
        public bool? AllowUploadStatistic
        {
            get { return _AllowUploadStatistic; }
            set
            {
                // Unlike AllowKnowleadgeBaseUrl below, this flag is nullable: null, true and false
                // are three distinct stored states, and any change among them notifies.
                if (_AllowUploadStatistic != value)
                {
                    _AllowUploadStatistic = value;
                    OnPropertyChanged(nameof(AllowUploadStatistic));
                }
            }
        }

        [XmlAttribute("AllowKnowleadgeBaseUrl")]
        public bool AllowKnowleadgeBaseUrl
        {
            get { return _AllowKnowleadgeBaseUrl; }
            set
            {
                if (_AllowKnowleadgeBaseUrl != value)
                {
                    _AllowKnowleadgeBaseUrl = value;
                    OnPropertyChanged(nameof(AllowKnowleadgeBaseUrl));
                }
            }
        }
    }
}
