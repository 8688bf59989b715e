using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo
{
	/// <summary>What a backup job backs up (its databases), as the user edits it.</summary>
	public class BackupJobInfoModel : ModelBase
	{
		private DatabaseItemsModel _databaseItems = new DatabaseItemsModel();

		public DatabaseItemsModel DatabaseItems
		{
			get { return _databaseItems; }
			set { SetField(ref _databaseItems, value ?? new DatabaseItemsModel()); }
		}
	}
}
