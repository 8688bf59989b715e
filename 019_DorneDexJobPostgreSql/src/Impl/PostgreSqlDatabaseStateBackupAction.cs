namespace DorneDex.Job.PostgreSql.Impl
{
    using System.Xml.Serialization;
    using Net.Tortevik.BackupCore.XSerialization;
    using DatabaseStates = Tortevik.NET.DorneDex.Job.MySql.impl.DatabaseStates;

    /// <summary>
    /// Defines a database state backup action.
    /// </summary>
    public class PostgreSqlDatabaseStateBackupAction
    {
        /// <summary>
        /// Backup command.
        /// </summary>
        [XmlAttribute("BackupCommand"), XmlDataType(typeof(string))]
        public string BackupCommand { get; set; }

        /// <summary>
        /// Database object states passed for backup.
        /// </summary>
        [XmlElement("DatabaseStates"), XmlDataType(typeof(DatabaseStates))]
        public DatabaseStates DatabaseStates { get; set; }
    }
}
