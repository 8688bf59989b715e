namespace Net.Tortevik.PRINORA.Context.Model
{
	/// <summary>Whether a job's page shows a new job (not saved yet) or edits a saved one.</summary>
	public enum ViewStatus
	{
		New,
		Edit
	}
}
