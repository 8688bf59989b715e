namespace Net.Tortevik.PRINORA.Context.Model.Job.Restore
{
	/// <summary>An object a restore job restores, under its own name or another.</summary>
	public interface IObjectRestoreWithRenaming
	{
		bool IsUseRenaming { get; set; }

		string RenameTo { get; set; }
	}
}
