/*
 * Holds the settings for a scripting-style database backup as an object that can be bound to views
 * and stored as XML. Each public setting wraps a private field. The constructor sets the starting
 * values. Every setter writes its field and raises PropertyChanged only when the value actually
 * changes. The [XmlAttribute] names define the stored format, so XmlSerializer reads and writes
 * these same properties.
 */
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
    /// <summary>
    /// Implements IDatabaseBackupOptions for the backup job and INotifyPropertyChanged for data
    /// binding. The public parameterless constructor lets XmlSerializer create instances.
    /// </summary>
    public class ScriptingBackupOption : IDatabaseBackupOptions, INotifyPropertyChanged
    {
        /// <summary>
        /// Never assigned in the constructor, so a new instance starts with the default value of
        /// the ScriptingType enum until the setter or the deserializer changes it.
        /// </summary>
        private ScriptingType _scriptingType;
        /// <summary>
        /// Starts false, because the constructor leaves it at the bool default.
        /// </summary>
        private bool _verifyAfterBackup;
        private bool _scriptDatabaseHeader;
        private bool _scriptRolesAndUsers;
        private bool _scriptSchemas;
        private bool _scriptUserDefinedTypes;
        private bool _scriptAssemblies;
        private bool _scriptUserDefinedAggregates;
        private bool _scriptUserDefinedFunctionsAndProcedures;
        private bool _scriptViews;
        private bool _scriptTabes;
        /// <summary>
        /// Backs ScriptXmlSchemeCollection but is stored under the attribute name
        /// "SchemeCollection", so the field, property and XML names differ.
        /// </summary>
        private bool _xmlSchemeCollection;
        private bool _scriptData;
        private bool _scriptIndexes;
        private bool _scriptTriggers;
        private bool _scriptCertificates;
        private bool _scriptCheckConstraints;
        private bool _scriptFullTextCatalogs;
        private bool _scriptPermissions;
        /// <summary>
        /// Starts false, like _verifyAfterBackup, because the constructor does not set it.
        /// </summary>
        private bool _includeIfNotExists;

        private TSqlEngineType _TargetEngineType;
        private SqlServerVersion _targetVersion;
        /// <summary>
        /// Both of these fields start false: _continueScriptingOnError by the bool default,
        /// _createSnapshot through DefaultCreateSnapshot.
        /// </summary>
        private bool _continueScriptingOnError;
        private bool _createSnapshot;

        /// <summary>
        /// Public const that gives the starting value of CreateSnapshot, so other code can check
        /// against the same default.
        /// </summary>
        public const bool DefaultCreateSnapshot = false;


        /// <summary>
        /// Turns on all seventeen object-category switches and picks the Default members for the
        /// target version and engine. During deserialization XmlSerializer runs this constructor
        /// first and then applies only the attributes it finds. For example, stored XML with no
        /// ScriptViews attribute loads with ScriptViews still true.
        /// </summary>
        public ScriptingBackupOption()
        {
            _scriptDatabaseHeader = true;
            _scriptRolesAndUsers = true;
            _scriptSchemas = true;
            _scriptUserDefinedTypes = true;
            _scriptAssemblies = true;
            _scriptUserDefinedAggregates = true;
            _scriptUserDefinedFunctionsAndProcedures = true;
            _scriptViews = true;
            _scriptTabes = true;
            _scriptData = true;
            _scriptIndexes = true;
            _scriptTriggers = true;
            _scriptFullTextCatalogs = true;
            _scriptCheckConstraints = true;
            _scriptCertificates = true;
            _scriptPermissions = true;
            _xmlSchemeCollection = true; 
            // Assigned straight to the fields rather than through the setters, so building an
            // instance raises no PropertyChanged events.
            _targetVersion = SqlServerVersion.Default;
            _TargetEngineType = TSqlEngineType.Defaut;
            _createSnapshot = DefaultCreateSnapshot;
        }

        /// <summary>
        /// The enum is stored as an XML attribute. XmlSerializer writes an enum by its member name,
        /// so renaming an enum member makes older stored files fail to load that value.
        /// </summary>
        [XmlAttribute("ScriptingType")]
        public ScriptingType ScriptingType
        {
            get
            {
                return _scriptingType;
            }

            set
            {
                // Same-value guard used by every setter: assigning the current value, such as
                // false when the field is already false, neither writes the field nor raises an
                // event.
                if (_scriptingType != value)
                {
                    _scriptingType = value;
                    // nameof keeps the reported name in step with the property if it is renamed,
                    // so binding clients keep matching.
                    RaisePropertyChanged(nameof(ScriptingType));
                }
            }
        }

        /// <summary>
        /// Stays null until a handler subscribes, which is why RaisePropertyChanged uses a
        /// null-conditional call.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The annotation marks the string parameter as a property name for tooling that checks
        /// INotifyPropertyChanged callers.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the ?. makes this a no-op. The event delegate is read once, so a
            // handler that unsubscribes between the check and the call cannot cause a null
            // dereference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A read-only mirror of VerifyAfterBackup. It has no setter, so XmlSerializer does not
        /// store it. Because the VerifyAfterBackup setter raises its event under the name
        /// "VerifyAfterBackup", listeners see no separate notification for this property.
        /// </summary>
        public bool VerifyBackupFile
        {
            get
            {
                return VerifyAfterBackup;
            }
        }

        /// <summary>
        /// The only serialized verification flag. It is false on a new instance.
        /// </summary>
        [XmlAttribute("VerifyAfterBackup")]
        public bool VerifyAfterBackup
        {
            get
            {
                return _verifyAfterBackup;
            }

            set
            {
                if (_verifyAfterBackup != value)
                {
                    _verifyAfterBackup = value;
                    RaisePropertyChanged(nameof(VerifyAfterBackup));
                }
            }
        }

        /// <summary>
        /// The boolean switches from here to ScriptPermissions all follow the same pattern: default
        /// true, stored under an attribute named like the property, and notified only on a real
        /// change.
        /// </summary>
        [XmlAttribute("ScriptDatabaseHeader")]
        public bool ScriptDatabaseHeader
        {
            get
            {
                return _scriptDatabaseHeader;
            }

            set
            {
                if (_scriptDatabaseHeader != value)
                {
                    _scriptDatabaseHeader = value;
                    RaisePropertyChanged(nameof(ScriptDatabaseHeader));
                }
            }
        }

        [XmlAttribute("ScriptRolesAndUsers")]
        public bool ScriptRolesAndUsers
        {
            get
            {
                return _scriptRolesAndUsers;
            }

            set
            {
                if (_scriptRolesAndUsers != value)
                {
                    _scriptRolesAndUsers = value;
                    RaisePropertyChanged(nameof(ScriptRolesAndUsers));
                }
            }
        }

        [XmlAttribute("ScriptSchemas")]
        public bool ScriptSchemas
        {
            get
            {
                return _scriptSchemas;
            }

            set
            {
                if (_scriptSchemas != value)
                {
                    _scriptSchemas = value;
                    RaisePropertyChanged(nameof(ScriptSchemas));
                }
            }
        }

        [XmlAttribute("ScriptUserDefinedTypes")]
        public bool ScriptUserDefinedTypes
        {
            get
            {
                return _scriptUserDefinedTypes;
            }

            set
            {
                if (_scriptUserDefinedTypes != value)
                {
                    _scriptUserDefinedTypes = value;
                    RaisePropertyChanged(nameof(ScriptUserDefinedTypes));
                }
            }
        }

        [XmlAttribute("ScriptAssemblies")]
        public bool ScriptAssemblies
        {
            get
            {
                return _scriptAssemblies;
            }

            set
            {
                if (_scriptAssemblies != value)
                {
                    _scriptAssemblies = value;
                    RaisePropertyChanged(nameof(ScriptAssemblies));
                }
            }
        }

        [XmlAttribute("ScriptUserDefinedAggregates")]
        public bool ScriptUserDefinedAggregates
        {
            get
            {
                return _scriptUserDefinedAggregates;
            }

            set
            {
                if (_scriptUserDefinedAggregates != value)
                {
                    _scriptUserDefinedAggregates = value;
                    RaisePropertyChanged(nameof(ScriptUserDefinedAggregates));
                }
            }
        }

        [XmlAttribute("ScriptUserDefinedFunctionsAndProcedures")]
        public bool ScriptUserDefinedFunctionsAndProcedures
        {
            get
            {
                return _scriptUserDefinedFunctionsAndProcedures;
            }

            set
            {
                if (_scriptUserDefinedFunctionsAndProcedures != value)
                {
                    _scriptUserDefinedFunctionsAndProcedures = value;
                    RaisePropertyChanged(nameof(ScriptUserDefinedFunctionsAndProcedures));
                }
            }
        }

        [XmlAttribute("ScriptViews")]
        public bool ScriptViews
        {
            get
            {
                return _scriptViews;
            }

            set
            {
                if (_scriptViews != value)
                {
                    _scriptViews = value;
                    RaisePropertyChanged(nameof(ScriptViews));
                }
            }
        }

        /// <summary>
        /// The attribute string matches the property spelling exactly. Changing it would make
        /// stored files lose this value, which would then fall back to the constructor default of
        /// true.
        /// </summary>
        [XmlAttribute("ScriptTabes")]
        public bool ScriptTabes
        {
            get
            {
                return _scriptTabes;
            }

            set
            {
                if (_scriptTabes != value)
                {
                    _scriptTabes = value;
                    RaisePropertyChanged(nameof(ScriptTabes));
                }
            }
        }

        /// <summary>
        /// Stored as "SchemeCollection", not under the property name. Renaming the property leaves
        /// the file format unchanged, but editing this attribute string makes older files load the
        /// default of true.
        /// </summary>
        [XmlAttribute("SchemeCollection")]
        public bool ScriptXmlSchemeCollection
        {
            get
            {
                return _xmlSchemeCollection;
            }

            set
            {
                if (_xmlSchemeCollection != value)
                {
                    _xmlSchemeCollection = value;
                    RaisePropertyChanged(nameof(ScriptXmlSchemeCollection));
                }
            }
        }

        /// <summary>
        /// On by default like the schema-object switches, so a plain new instance scripts table
        /// contents as well as definitions.
        /// </summary>
        [XmlAttribute("ScriptData")]
        public bool ScriptData
        {
            get
            {
                return _scriptData;
            }

            set
            {
                if (_scriptData != value)
                {
                    _scriptData = value;
                    RaisePropertyChanged(nameof(ScriptData));
                }
            }
        }

        [XmlAttribute("ScriptIndexes")]
        public bool ScriptIndexes
        {
            get
            {
                return _scriptIndexes;
            }

            set
            {
                if (_scriptIndexes != value)
                {
                    _scriptIndexes = value;
                    RaisePropertyChanged(nameof(ScriptIndexes));
                }
            }
        }

        [XmlAttribute("ScriptTriggers")]
        public bool ScriptTriggers
        {
            get
            {
                return _scriptTriggers;
            }

            set
            {
                if (_scriptTriggers != value)
                {
                    _scriptTriggers = value;
                    RaisePropertyChanged(nameof(ScriptTriggers));
                }
            }
        }

        [XmlAttribute("ScriptCertificates")]
        public bool ScriptCertificates
        {
            get
            {
                return _scriptCertificates;
            }

            set
            {
                if (_scriptCertificates != value)
                {
                    _scriptCertificates = value;
                    RaisePropertyChanged(nameof(ScriptCertificates));
                }
            }
        }

        [XmlAttribute("ScriptCheckConstraints")]
        public bool ScriptCheckConstraints
        {
            get
            {
                return _scriptCheckConstraints;
            }

            set
            {
                if (_scriptCheckConstraints != value)
                {
                    _scriptCheckConstraints = value;
                    RaisePropertyChanged(nameof(ScriptCheckConstraints));
                }
            }
        }

        [XmlAttribute("ScriptFullTextCatalogs")]
        public bool ScriptFullTextCatalogs
        {
            get
            {
                return _scriptFullTextCatalogs;
            }

            set
            {
                if (_scriptFullTextCatalogs != value)
                {
                    _scriptFullTextCatalogs = value;
                    RaisePropertyChanged(nameof(ScriptFullTextCatalogs));
                }
            }
        }

        [XmlAttribute("ScriptPermissions")]
        public bool ScriptPermissions
        {
            get
            {
                return _scriptPermissions;
            }

            set
            {
                if (_scriptPermissions != value)
                {
                    _scriptPermissions = value;
                    RaisePropertyChanged(nameof(ScriptPermissions));
                }
            }
        }

        /// <summary>
        /// One of the few switches that starts false, so a new instance emits no existence guards
        /// unless this is turned on.
        /// </summary>
        [XmlAttribute("IncludeIfNotExists")]
        public bool IncludeIfNotExists
        {
            get
            {
                return _includeIfNotExists;
            }

            set
            {
                if (_includeIfNotExists != value)
                {
                    _includeIfNotExists = value;
                    RaisePropertyChanged(nameof(IncludeIfNotExists));
                }
            }
        }

        /// <summary>
        /// The backing field uses a capitalised name, unlike the others. The property and attribute
        /// names match each other, so the stored format does not depend on the field name.
        /// </summary>
        [XmlAttribute("TargetEngineType")]
        public TSqlEngineType TargetEngineType
        {
            get
            {
                return _TargetEngineType;
            }

            set
            {
                if (_TargetEngineType != value)
                {
                    _TargetEngineType = value;
                    RaisePropertyChanged(nameof(TargetEngineType));
                }
            }
        }

        /// <summary>
        /// Starts at SqlServerVersion.Default from the constructor, and stored XML without this
        /// attribute keeps that value.
        /// </summary>
        [XmlAttribute("TargetVersion")]
        public SqlServerVersion TargetVersion
        {
            get
            {
                return _targetVersion;
            }

            set
            {
                if (_targetVersion != value)
                {
                    _targetVersion = value;
                    RaisePropertyChanged(nameof(TargetVersion));
                }
            }
        }

        /// <summary>
        /// Starts false, so by default the stored setting asks scripting to stop at the first error
        /// rather than go on.
        /// </summary>
        [XmlAttribute("ContinueScriptingOnError")]
        public bool ContinueScriptingOnError
        {
            get
            {
                return _continueScriptingOnError;
            }

            set
            {
                if (_continueScriptingOnError != value)
                {
                    _continueScriptingOnError = value;
                    RaisePropertyChanged(nameof(ContinueScriptingOnError));
                }
            }
        }

        /// <summary>
        /// Starts at DefaultCreateSnapshot. The setter compares in the opposite order from the
        /// others, which gives the same result: an event is raised only when the value differs.
        /// </summary>
        [XmlAttribute("CreateSnapshot")]
        public bool CreateSnapshot
        {
            get
            {
                return _createSnapshot;
            }
            set
            {
                if (value != _createSnapshot)
                {
                    _createSnapshot = value;
                    RaisePropertyChanged(nameof(CreateSnapshot));
                }
            }
        }
    }
}
