using DorneDex.Data.Common.Meta;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The order of the members fixes their byte values, so new members must go at the end. Each
	/// StringValue must keep matching the state text it maps from.
	/// </summary>
	public enum DatabaseState : byte
	{
		/// <summary>
		/// The database is available for access. The primary filegroup is online, although the undo phase of recovery may not have been completed.
		/// </summary>
		[StringValue( "ONLINE" )]
		Online,
		/// <summary>
		/// One or more files of the primary filegroup of the database are being restored or one or more secondary files are being restored offline. The database is unavailable.
		/// </summary>
		[StringValue( "RESTORING" )]
		Restoring,
		/// <summary>
		/// A server failure occurred while the database was being restored. Recovery will start automatically on restart of SQL Server. The database is unavailable.
		/// </summary>
		[StringValue( "RECOVERING" )]
		Recovering,
		/// <summary>
		/// The database or log file cannot be recovered, because no log files can be found or all log files are damaged and the database is in a usable state.
		/// </summary>
		[StringValue( "RECOVERY_PENDING" )]
		RecoveryPending,
		/// <summary>
		/// The database is damaged, and this state precludes recovery, or the database is marked as RECOVERY_PENDING for multiple times - the auto recovery failed.
		/// </summary>
		[StringValue( "SUSPECT" )]
		Suspect,
    /// <summary>
		/// Emergency state.
		/// </summary>
		[StringValue( "EMERGENCY" )]
		Emergency,
    /// <summary>
    /// The database is unavailable. A database becomes offline by explicit user action and remains offline until additional user action is taken.
    /// </summary>
    [StringValue( "OFFLINE" )]
    Offline,
    /// <summary>
    /// Copying script...
    /// </summary>
    [StringValue( "COPYING" )]
    Copying,
  }
}
