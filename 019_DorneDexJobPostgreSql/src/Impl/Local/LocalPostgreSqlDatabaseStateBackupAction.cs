/*
 * Serializable XML pair of a backup command, stored as an attribute, and a DatabaseStates element;
 * DatabaseStates comes from a MySql namespace through the alias.
 */
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using DatabaseStates = Tortevik.NET.DorneDex.Job.MySql.impl.DatabaseStates;

namespace DorneDex.Job.PostgreSql.Impl.Local
{
    public class LocalPostgreSqlDatabaseStateBackupAction
    {
        #region Properties
        [XmlAttribute("BackupCommand")]
        [XmlDataType(typeof(string))]
        public string BackupCommand { get; set; }
        
        [XmlElement("DatabaseStates")]
        [XmlDataType(typeof(DatabaseStates))]
        public DatabaseStates DatabaseStates { get; set; }
        #endregion Properties
    }
}
