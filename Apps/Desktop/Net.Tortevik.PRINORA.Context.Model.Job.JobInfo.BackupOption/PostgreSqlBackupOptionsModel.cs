using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption
{
	/// <summary>The options of a PostgreSQL job's dump (pg_dump) as the advanced options window edits them.</summary>
	public class PostgreSqlBackupOptionsModel : BaseBackupOptionsModel
	{
		private readonly PostgreSqlBackupOptionsInfo _info;

		public PostgreSqlBackupOptionsModel(PostgreSqlBackupOptionsInfo info = null)
		{
			// With no info, a new dump has both data and schema on and every other flag at its
			// default. Otherwise the model works on what CopyInfo returns for the given info.
			_info = info == null ? new PostgreSqlBackupOptionsInfo { Data = true, Schema = true } : CopyInfo(info);
		}

		public string Encoding
		{
			get { return _info.Encoding; }
			// Every setter writes straight into _info and notifies without comparing, so
			// re-setting the same value still raises the notice.
			set { _info.Encoding = value; OnPropertyChanged(); }
		}

		public bool Create
		{
			get { return _info.Create; }
			set { _info.Create = value; OnPropertyChanged(); }
		}

		public bool Clean
		{
			get { return _info.Clean; }
			set { _info.Clean = value; OnPropertyChanged(); }
		}

		public bool IfExists
		{
			get { return _info.IfExists; }
			set { _info.IfExists = value; OnPropertyChanged(); }
		}

		public bool Data
		{
			get { return _info.Data; }
			set { _info.Data = value; OnPropertyChanged(); }
		}

		public bool Schema
		{
			get { return _info.Schema; }
			set { _info.Schema = value; OnPropertyChanged(); }
		}

		public bool Blobs
		{
			get { return _info.Blobs; }
			set { _info.Blobs = value; OnPropertyChanged(); }
		}

		public bool NoOwner
		{
			get { return _info.NoOwner; }
			set { _info.NoOwner = value; OnPropertyChanged(); }
		}

		public bool NoPrivileges
		{
			get { return _info.NoPrivileges; }
			set { _info.NoPrivileges = value; OnPropertyChanged(); }
		}

		public int? LockWaitTimeout
		{
			get { return _info.LockWaitTimeout; }
			// Null passes through as it is, so the contract can tell a timeout that was never
			// given apart from a value.
			set { _info.LockWaitTimeout = value; OnPropertyChanged(); }
		}

		public PostgreSqlFileFormat FileFormat
		{
			get { return _info.FileFormat; }
			set { _info.FileFormat = value; OnPropertyChanged(); }
		}

		public string CustomArgument
		{
			get { return _info.CustomArgument; }
			// The argument is stored exactly as typed. Nothing here trims or checks it.
			set { _info.CustomArgument = value; OnPropertyChanged(); }
		}

		public override BaseBackupOptionsInfo ToContract()
		{
			// This goes through CopyInfo like the constructor, rather than returning _info.
			return CopyInfo(_info);
		}
	}
}
