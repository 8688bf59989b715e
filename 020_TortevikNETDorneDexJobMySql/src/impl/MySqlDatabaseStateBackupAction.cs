/*
 * Gives the XML shape of a database-state backup action: the command is written as an attribute
 * and the states as a nested element, whose class has no members.
 */
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	public class MySqlDatabaseStateBackupAction
	{
		[XmlAttribute("BackupCommand")]
		[XmlDataType(typeof(string))]
		public string BackupCommand
		{
			get;
			set;
		}

		[XmlElement("DatabaseStates")]
		[XmlDataType(typeof(DatabaseStates))]
		public DatabaseStates DatabaseStates
		{
			get;
			set;
		}
	}

	public class DatabaseStates
	{

	}
}
