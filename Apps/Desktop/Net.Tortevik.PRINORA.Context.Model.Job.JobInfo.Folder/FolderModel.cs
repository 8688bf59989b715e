using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Folder
{
	/// <summary>A folder a job backs up (the service names it in the backup after its path).</summary>
	public class FolderModel : ModelBase
	{
		private string _path;

		public string Name { get; set; }

		public string Path
		{
			get { return _path; }
			set { SetField(ref _path, value); }
		}
	}
}
