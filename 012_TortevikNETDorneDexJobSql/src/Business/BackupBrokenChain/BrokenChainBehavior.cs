namespace Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain
{
	/// <summary>
	/// Behavior when differential backup chain is broken.
	/// </summary>
	public enum BrokenChainBehavior : byte
	{
		/// <summary>
		/// Log broken chain warning if differential backup chain is broken.
		/// </summary>
		Warning,
		/// <summary>
		/// Report broken chain error if differential backup chain is broken.
		/// </summary>
		Error,
		/// <summary>
		/// Create full backup if differential backup chain is broken.
		/// </summary>
		MakeFull
	}
}
