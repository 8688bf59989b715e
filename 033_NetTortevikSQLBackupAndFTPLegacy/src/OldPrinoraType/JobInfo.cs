/*
 * Defines the object model that a backup job's configuration is read into or written from as XML.
 * JobInfo holds one job's SQL Server connection, database and folder selections, zip, scripting,
 * before and after scripts, run, email and destination settings, and SqlServerInfo holds the
 * server connection details. The classes carry no logic. System.Xml.Serialization attributes fix
 * each property's XML attribute or element name, and XmlDataType attributes name a type for the
 * property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.SQLBackupAndFTP.Legacy.OldPrinoraType.Destination;

namespace Net.Tortevik.SQLBackupAndFTP.Legacy.OldPrinoraType
{
    /// <summary>
    /// Several properties are stored under names other than their own, such as IsBackupToSubFolders
    /// as BackupToSubFolders and BackupOption as BackupOptions. Renaming a property is harmless,
    /// but changing an attribute string stops existing XML from mapping onto it.
    /// </summary>
    public class JobInfo
    {
        [XmlAttribute("JobID")]
        public Guid JobID { get; set; }

        [XmlAttribute("AllNonSystemDb")]
        public bool AllNonSystemDb { get; set; }

        [XmlArray("ExcludeDatabases"), XmlArrayItem("Database")]
        public List<string> ExcludeDatabases { get; set; }

        [XmlElement("FoldersBackupInfo")]
        [XmlDataType(typeof(FoldersBackupInfo))]
        public FoldersBackupInfo FoldersBackupInfo { get; set; }

        [XmlElement("BackupToSubFolders")]
        public bool IsBackupToSubFolders { get; set; }

        [XmlArray("Databases"), XmlArrayItem("Database")]
        public List<string> Databases { get; set; }
        
        [XmlAttribute("TempFolder")]
        public string TempFolder { get; set; }
        [XmlAttribute("DbTimeout")]
        public int DbTimeout { get; set; }

        [XmlElement("BackupOptions")]
        [XmlDataType(typeof(BackupOptions))]
        public BackupOptions BackupOption { get; set; }

        [XmlElement("SqlServer")]
        public SqlServerInfo SqlServer { get; set; }

        [XmlArray("Folders"), XmlArrayItem("Folder", typeof(BackupFolder))]
        public List<BackupFolder> Folders { get; set; }

        /// <summary>
        /// Declared as Collection&lt;BackupType&gt;, while XmlDataType names
        /// ObservableCollection&lt;BackupType&gt;; Destinations uses the same pairing.
        /// </summary>
        [XmlArray("FoldersBackupType"), XmlArrayItem("BackupType", typeof(BackupType))]
        [XmlDataType(typeof(ObservableCollection<BackupType>))]
        public Collection<BackupType> FoldersBackupType { get; set; }

        [XmlElement("Zip")]
        [XmlDataType(typeof(ZipInfo))]
        public ZipInfo Zip { get; set; }

        [XmlElement("SqlScripting")]
        public SqlScripting Scripting { get; set; }

        [XmlElement("ScriptBefore")]
        public String ScriptBefore { get; set; }

        [XmlElement("ScriptAfter")]
        public String ScriptAfter { get; set; }

        [XmlElement("Run")]
        [XmlDataType(typeof(RunInfo))]
        public RunInfo Run { get; set; }

        [XmlElement("Email")]
        [XmlDataType(typeof(EmailInfo))]
        public EmailInfo Email { get; set; }

        [XmlArray("Destinations"), XmlArrayItem("Destination", typeof(IDestinationConfiguration))]
        [XmlDataType(typeof(ObservableCollection<IDestinationConfiguration>))]
        public Collection<IDestinationConfiguration> Destinations { get; set; }
    }

    /// <summary>
    /// Connection settings for the SQL Server instance, serialized entirely as attributes of the
    /// SqlServer element.
    /// </summary>
    public class SqlServerInfo
    {
        [XmlAttribute("Server")]
        public string Server
        {
            get;
            set;
        }

        [XmlAttribute("User")]
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// The C# name differs from the Password attribute it maps to.
        /// </summary>
        [XmlAttribute("Password")]
        public string XmlPassword
        {
            get;
            set;
        }

        [XmlAttribute("IntegratedSecurity")]
        public bool IntegratedSecurity
        {
            get;
            set;
        }
    }
}
