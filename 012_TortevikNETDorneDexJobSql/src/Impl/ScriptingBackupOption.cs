namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    using System.Xml.Serialization;
    using global::Net.Tortevik.DorneDex.Destination.Annotations;

    /// <summary>
    /// The options about scripting database.
    /// </summary>
    public class ScriptingBackupOption : global::Net.Tortevik.DorneDex.Job.Business.Interface.IDatabaseBackupOptions, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Not set in the constructor, so verification starts off false, and saved XML without a
        /// VerifyAfterBackup attribute leaves it false. The XmlAttribute names on the properties
        /// below are the saved format. If one is renamed, values already stored under the old name
        /// are ignored and fall back to these defaults.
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
        private bool _scriptData;
        private bool _scriptIndexes;
        private bool _scriptTriggers;
        private bool _scriptCertificates;
        private bool _scriptCheckConstraints;
        private bool _scriptFullTextCatalogs;
        private bool _scriptPermissions;

        /// <summary>
        /// Every Script* option starts as true, so a new job scripts every kind of item.
        /// XmlSerializer runs this constructor before it applies the attributes it finds, so an
        /// attribute missing from saved XML leaves that option true, not false.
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
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call reads the handler only once. With no subscribers nothing
            // happens, and an unsubscribe racing this call cannot cause a null dereference. The
            // name passed in must match the property name exactly, or bound listeners will not
            // refresh that property.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets a value indicating whether to verify backup files.
        /// </summary>
        public bool VerifyBackupFile
        {
            // Read-only view of VerifyAfterBackup. Because it has no setter, XmlSerializer does
            // not write it, so the saved file holds the value only once. It raises no change event
            // of its own, so listeners see its changes only as "VerifyAfterBackup".
            get
            {
                return VerifyAfterBackup;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to verify backup files.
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
                // Assigning the current value does nothing and raises no event. Loading XML that
                // matches the defaults, or applying the same setting again, therefore does not
                // notify listeners. Every setter below follows the same rule.
                if (_verifyAfterBackup != value)
                {
                    _verifyAfterBackup = value;
                    // The field is updated before the event fires, so handlers that read the
                    // property already see the new value.
                    RaisePropertyChanged("VerifyAfterBackup");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script database header.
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
                    RaisePropertyChanged("ScriptDatabaseHeader");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script role and users.
        /// </summary>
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
                    RaisePropertyChanged("ScriptRolesAndUsers");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script schemas.
        /// </summary>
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
                    RaisePropertyChanged("ScriptSchemas");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script user defined types.
        /// </summary>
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
                    RaisePropertyChanged("ScriptUserDefinedTypes");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script assemblies.
        /// </summary>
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
                    RaisePropertyChanged("ScriptAssemblies");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script user defined aggregates.
        /// </summary>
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
                    RaisePropertyChanged("ScriptUserDefinedAggregates");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script user defined functions and procedures.
        /// </summary>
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
                    RaisePropertyChanged("ScriptUserDefinedFunctionsAndProcedures");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script views.
        /// </summary>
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
                    RaisePropertyChanged("ScriptViews");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script tables.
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
                    // The stored attribute and the event name are "ScriptTabes" exactly as
                    // spelled. Saved settings and any listener that filters on this name depend on
                    // that exact string.
                    _scriptTabes = value;
                    RaisePropertyChanged("ScriptTabes");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script data.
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
                    RaisePropertyChanged("ScriptData");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script indexes.
        /// </summary>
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
                    RaisePropertyChanged("ScriptIndexes");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script triggers.
        /// </summary>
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
                    RaisePropertyChanged("ScriptTriggers");
                }
            }
        }

        /// <summary>
        /// Gets or sets s value indicating whether to script certificartes.
        /// </summary>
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
                    RaisePropertyChanged("ScriptCertificates");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script check constraints.
        /// </summary>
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
                    RaisePropertyChanged("ScriptCheckConstraints");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script full text catatlogs.
        /// </summary>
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
                    RaisePropertyChanged("ScriptFullTextCatalogs");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to script permissions.
        /// </summary>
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
                    RaisePropertyChanged("ScriptPermissions");
                }
            }
        }
    }
}
