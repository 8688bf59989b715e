using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms
{
	/// <summary>A database of the server, and whether the job backs it up.</summary>
	public class DatabaseModel : ModelBase
	{
		private bool _isSelected;

		public DatabaseModel(string name, bool isSystem = false)
		{
			Name = name;
			IsSystem = isSystem;
		}

		/// <param name="status">The database's state as the server tells it (null: not asked).</param>
		/// <param name="sourceDatabaseName">The database a restore reads from, when it restores under another name.</param>
		public DatabaseModel(string name, bool isSystem, bool isSelected, string status, string sourceDatabaseName)
			: this(name, isSystem)
		{
			_isSelected = isSelected;
			Status = status;
			SourceDatabaseName = sourceDatabaseName;
		}

		public string Status { get; }

		public string SourceDatabaseName { get; }

		public string Name { get; }

		public bool IsSystem { get; }

		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetField(ref _isSelected, value); }
		}
	}
}
