/*
 * Describes a database move for XML serialization, with the source and destination database names
 * as attributes and optional local SQL Server settings as a child element. Those settings hold a
 * restore-check flag, which is false by default, and a list of files, each with a type, name and
 * path.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public class DatabaseMoveInfo
    {
        [XmlAttribute( "SourceDatabase" )]
        public string SourceDatabase { get; set; }

        [XmlAttribute( "DestinationDatabase" )]
        public string DestinationDatabase { get; set; }

        [XmlElement( "LocalSqlServerSettings" )]
        public LocalSqlServerDatabaseMoveSettings LocalSqlServerSettings { get; set; }

        public class LocalSqlServerDatabaseMoveSettings
        {
            private volatile ICollection<LocalSqlServerDatabaseMoveFileSettings> _files;

            [XmlAttribute( "CheckAfterRestore" )]
            [XmlDefaultValue( false )]
            public bool CheckAfterRestore { get; set; }

            [XmlArray( "Files" ), XmlArrayItem( "File", typeof ( LocalSqlServerDatabaseMoveFileSettings ) )]
            public ICollection<LocalSqlServerDatabaseMoveFileSettings> Files
            {
                // The list is created on first read, so callers and the deserializer can add to
                // Files without a null check. Assigning null makes the next read return a new
                // empty list.
                get { return _files ?? ( _files = new List<LocalSqlServerDatabaseMoveFileSettings>() ); }
                set { _files = value; }
            }
        }

        public class LocalSqlServerDatabaseMoveFileSettings
        {
            [XmlAttribute( "Type" )]
            public byte Type { get; set; }

            [XmlAttribute( "Name" )]
            public string Name { get; set; }

            [XmlAttribute( "Path" )]
            public string Path { get; set; }
        }
    }
}
