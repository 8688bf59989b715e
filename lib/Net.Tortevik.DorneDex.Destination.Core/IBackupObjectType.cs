namespace Net.Tortevik.DorneDex.Destination.Core
{
	/// <summary>
	/// A kind of backup (full, differential, transaction log, folder, incremental; see
	/// ObjectBackupType) that a job destination receives.
	/// </summary>
	public interface IBackupObjectType
	{
		byte BackupType { get; set; }
	}
}
