namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// Byte values are 0, 1 and 2 in declared order, so inserting a member would shift the later
	/// ones.
	/// </summary>
	public enum NativeBackupCompression : byte
	{
		/// <summary>
		/// The default server configuration option is used to determine whether the backup is compressed
		/// </summary>
		Default,
		/// <summary>
		/// The backup is compressed
		/// </summary>
		Compress,
		/// <summary>
		/// The backup is not compressed
		/// </summary>
		DontCompress
	}
}
