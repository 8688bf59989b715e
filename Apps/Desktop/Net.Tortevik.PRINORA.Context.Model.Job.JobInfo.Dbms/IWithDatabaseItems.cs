namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms
{
	/// <summary>A model that holds the databases a job works on (the database control edits them).</summary>
	public interface IWithDatabaseItems
	{
		DatabaseItemsModel DatabaseItems { get; set; }
	}
}
