namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>Where the saving of a job's settings stands, as the job's page shows it.</summary>
	public enum SaveJobState
	{
		None,
		Save,
		Saved
	}
}
