namespace Net.Tortevik.DorneDex.Job.Business.Common.Backup
{
	/// <summary>
	/// The kinds of backup a destination keeps, as a job's settings store them (a destination's
	/// and a folder backup's backup types are bytes of these values; the log's object types share
	/// the numbers).
	/// </summary>
	public enum BackupType : byte
	{
		Full = 1,
		Diff = 2,
		Tran = 3,
		Folder = 4,
		Inc = 5
	}
}
