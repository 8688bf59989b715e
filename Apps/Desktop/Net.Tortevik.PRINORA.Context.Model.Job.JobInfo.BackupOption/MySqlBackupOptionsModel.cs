using System.Collections.Generic;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using ContractSqlType = Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions.SqlType;
using SqlType = Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption.Enum.SqlType;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption
{
	/// <summary>
	/// The options of a MySQL job's dump (mysqldump) as the advanced options window edits them.
	/// The export type <see cref="SqlType.Without"/> is a dump without rows (the service's
	/// <c>SqlData</c> off); the options the window does not show travel unchanged.
	/// </summary>
	public class MySqlBackupOptionsModel : BaseBackupOptionsModel
	{
		private readonly MySqlBackupOptionsInfo _info;
		private EnumModel<SqlType> _sqlType;

		public MySqlBackupOptionsModel(MySqlBackupOptionsInfo info = null)
		{
			// A new info dumps both structure and rows. A given one is copied, so edits in the
			// window don't reach the caller's object.
			_info = info == null ? new MySqlBackupOptionsInfo { SqlData = true, SqlStructure = true } : Copy(info);
			// With SqlData off, the type shows as Without whatever SqlType holds; otherwise the
			// service's type is mapped.
			_sqlType = EnumModel<SqlType>.GetInstanse(_info.SqlData ? FromContract(_info.SqlType) : Enum.SqlType.Without);
		}

		/// <summary>The export types the window lists (it hides <see cref="SqlType.Without"/>).</summary>
		public IList<EnumModel<SqlType>> SqlTypes => EnumModel<SqlType>.GetAll();

		public EnumModel<SqlType> SqlType
		{
			get { return _sqlType; }
			// Null becomes Without, a dump without rows.
			set { SetField(ref _sqlType, value ?? EnumModel<SqlType>.GetInstanse(Enum.SqlType.Without)); }
		}

		public bool SqlStructure
		{
			get { return _info.SqlStructure; }
			set { _info.SqlStructure = value; OnPropertyChanged(); }
		}

		public bool SqlDropTable
		{
			get { return _info.SqlDropTable; }
			set { _info.SqlDropTable = value; OnPropertyChanged(); }
		}

		public bool SqlProcedureFunction
		{
			get { return _info.SqlProcedureFunction; }
			set { _info.SqlProcedureFunction = value; OnPropertyChanged(); }
		}

		public bool Events
		{
			get { return _info.Events; }
			set { _info.Events = value; OnPropertyChanged(); }
		}

		public bool SqlUseTransaction
		{
			get { return _info.SqlUseTransaction; }
			set { _info.SqlUseTransaction = value; OnPropertyChanged(); }
		}

		public bool LockTables
		{
			get { return _info.LockTables; }
			set { _info.LockTables = value; OnPropertyChanged(); }
		}

		public bool SqlExtended
		{
			get { return _info.SqlExtended; }
			set { _info.SqlExtended = value; OnPropertyChanged(); }
		}

		public bool SqlHexForBlob
		{
			get { return _info.SqlHexForBlob; }
			set { _info.SqlHexForBlob = value; OnPropertyChanged(); }
		}

		public int MaxAllowedPacket
		{
			get { return _info.MaxAllowedPacket; }
			set { _info.MaxAllowedPacket = value; OnPropertyChanged(); }
		}

		public string ExtraCommandLineParameters
		{
			get { return _info.ExtraCommandLineParameters; }
			set { _info.ExtraCommandLineParameters = value; OnPropertyChanged(); }
		}

		public override BaseBackupOptionsInfo ToContract()
		{
			// Works on a copy, so repeated calls leave the model's info unchanged.
			var info = Copy(_info);
			var type = SqlType.Value;
			info.SqlData = type != Enum.SqlType.Without;
			// With Without, SqlType is left as stored, so the earlier type travels unchanged.
			if (info.SqlData)
			{
				info.SqlType = ToContract(type);
			}
			return info;
		}

		private static SqlType FromContract(ContractSqlType type)
		{
			switch (type)
			{
				case ContractSqlType.UPDATE: return Enum.SqlType.Update;
				case ContractSqlType.REPLACE: return Enum.SqlType.Replace;
				// Anything other than UPDATE and REPLACE reads as Insert.
				default: return Enum.SqlType.Insert;
			}
		}

		private static ContractSqlType ToContract(SqlType type)
		{
			switch (type)
			{
				case Enum.SqlType.Update: return ContractSqlType.UPDATE;
				case Enum.SqlType.Replace: return ContractSqlType.REPLACE;
				// ToContract never passes Without here; Insert maps to INSERT.
				default: return ContractSqlType.INSERT;
			}
		}

		private static MySqlBackupOptionsInfo Copy(MySqlBackupOptionsInfo info)
		{
			return CopyInfo(info);
		}
	}
}
