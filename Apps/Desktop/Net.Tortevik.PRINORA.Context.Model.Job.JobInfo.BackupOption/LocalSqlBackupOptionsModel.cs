using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption
{
	/// <summary>
	/// The options of a SQL Server job's native backups as the advanced options window edits them.
	/// A copy-only job keeps the server's backup chain untouched (its schedule then offers full
	/// backups only, so a change of <see cref="IsCopyOnly"/> reschedules the job).
	/// </summary>
	public class LocalSqlBackupOptionsModel : BaseBackupOptionsModel
	{
		private readonly LocalSqlBackupOptionsInfo _info;

		public LocalSqlBackupOptionsModel(LocalSqlBackupOptionsInfo info = null)
		{
			_info = info == null ? new LocalSqlBackupOptionsInfo() : CopyInfo(info);
		}

		public bool IsCopyOnly
		{
			get { return _info.CopyOnly; }
			set { _info.CopyOnly = value; OnPropertyChanged(); }
		}

		public bool EnableCheckSum
		{
			get { return _info.EnableCheckSum; }
			set { _info.EnableCheckSum = value; OnPropertyChanged(); }
		}

		public bool VerifyAfterBackup
		{
			get { return _info.VerifyAfterBackup; }
			set { _info.VerifyAfterBackup = value; OnPropertyChanged(); }
		}

		public bool IgnoreOfflineDatabases
		{
			get { return _info.IgnoreOfflineDatabases; }
			set { _info.IgnoreOfflineDatabases = value; OnPropertyChanged(); }
		}

		public bool EnableBufferCount
		{
			get { return _info.EnableBufferCount; }
			set { _info.EnableBufferCount = value; OnPropertyChanged(); }
		}

		public int BufferCount
		{
			get { return _info.BufferCount; }
			set { _info.BufferCount = value; OnPropertyChanged(); }
		}

		public override BaseBackupOptionsInfo ToContract()
		{
			return CopyInfo(_info);
		}
	}
}
