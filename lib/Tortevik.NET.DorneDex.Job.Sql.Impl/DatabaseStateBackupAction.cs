using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The database states a SQL job backs up, and what it does with a database in any other state.
	/// </summary>
	public class DatabaseStateBackupAction
	{
		private ObservableCollection<DatabaseState> _databaseStates;

		[XmlArray("DatabaseStates"), XmlArrayItem("State")]
		public ObservableCollection<DatabaseState> DatabaseStates
		{
			get => _databaseStates ?? (_databaseStates = new ObservableCollection<DatabaseState>());
			set => _databaseStates = value;
		}

		[XmlAttribute("BackupCommand")]
		public ObjectBackupCommand BackupCommand { get; set; }
	}
}
