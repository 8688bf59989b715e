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

		public string Name { get; }

		public bool IsSystem { get; }

		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetField(ref _isSelected, value); }
		}
	}
}
