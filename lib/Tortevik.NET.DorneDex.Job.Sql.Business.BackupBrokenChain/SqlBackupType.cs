namespace Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain
{
	/// <summary>
	/// The kind of a backup set as the broken-chain check reads it from msdb's backupset.type
	/// ('D' database, 'I' differential, 'L' log), and the kind of backup the job is about to make.
	/// </summary>
	public enum SqlBackupType : byte
	{
		NotDetect = 0,
		Full = 1,
		Differential = 2,
		Log = 3,
		Copy = 4,
		Incremental = 5,
		TailLog = 6
	}
}
