using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption
{
	/// <summary>The options of a phpMyAdmin job's export as the advanced options window edits them.</summary>
	public class PhpMyAdminBackupOptionsModel : BaseBackupOptionsModel
	{
		private readonly PhpMyAdminBackupOptionsInfo _info;

		public PhpMyAdminBackupOptionsModel(PhpMyAdminBackupOptionsInfo info = null)
		{
			// With no info, a new export has both structure and data on and every other option at
			// its default. Otherwise the model works on what CopyInfo returns for the given info.
			_info = info == null ? new PhpMyAdminBackupOptionsInfo { SqlData = true, SqlStructure = true } : CopyInfo(info);
		}

		public SqlType SqlType
		{
			get { return _info.SqlType; }
			// Every setter writes straight into _info and raises a change notice. No value is
			// compared, so setting an unchanged value still notifies.
			set { _info.SqlType = value; OnPropertyChanged(); }
		}

		public bool SqlStructure
		{
			get { return _info.SqlStructure; }
			set { _info.SqlStructure = value; OnPropertyChanged(); }
		}

		public bool SqlData
		{
			get { return _info.SqlData; }
			set { _info.SqlData = value; OnPropertyChanged(); }
		}

		public bool SqlDropTable
		{
			get { return _info.SqlDropTable; }
			set { _info.SqlDropTable = value; OnPropertyChanged(); }
		}

		public bool SqlIfNotExists
		{
			get { return _info.SqlIfNotExists; }
			set { _info.SqlIfNotExists = value; OnPropertyChanged(); }
		}

		public bool SqlProcedureFunction
		{
			get { return _info.SqlProcedureFunction; }
			set { _info.SqlProcedureFunction = value; OnPropertyChanged(); }
		}

		public bool SqlUseTransaction
		{
			get { return _info.SqlUseTransaction; }
			set { _info.SqlUseTransaction = value; OnPropertyChanged(); }
		}

		public bool ServerCompression
		{
			get { return _info.ServerCompression; }
			set { _info.ServerCompression = value; OnPropertyChanged(); }
		}

		public override BaseBackupOptionsInfo ToContract()
		{
			// This goes through CopyInfo rather than handing out _info, the same way the
			// constructor takes a given info in.
			return CopyInfo(_info);
		}
	}
}
