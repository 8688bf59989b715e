using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	/// <summary>
	/// What a MySQL job's mysqldump writes (DumpHelper turns each option into its argument; the
	/// extra parameters go last, as typed). Each option is kept as an XML attribute of the job's
	/// settings and announces its changes. The defaults give a whole dump (structure, data,
	/// routines) in one transaction, with DROP TABLE, quoted names and extended inserts.
	/// </summary>
	public class MySqlBackupOptions : IDatabaseBackupOptions
	{
		public const int DefaultMaxAllowedPacket = 1024;

		private bool _verifyBackupFile;
		private SqlType _sqlType = SqlType.INSERT;
		private SqlCompatibility _sqlCompatibility = SqlCompatibility.NONE;
		private bool? _sqlColumnStatistics;
		private bool _sqlStructure = true;
		private bool _sqlData = true;
		private bool _sqlColumns;
		private bool _sqlDelayed;
		private bool _sqlProcedureFunction = true;
		private bool _sqlHexForBlob = true;
		private bool _sqlDisableFk = true;
		private bool _sqlDropDatabase;
		private bool _sqlDropTable = true;
		private bool _sqlBackQuotes = true;
		private bool _sqlIgnore;
		private bool _sqlExtended = true;
		private bool _sqlUseTransaction = true;
		private bool _sqlIncludeComments = true;
		private bool _sqlIfNotExists;
		private string _sqlHeaderComment;
		private int _maxAllowedPacket = DefaultMaxAllowedPacket;
		private bool _noCreateDatabaseStatement;
		private bool _lockTables;
		private string _extraCommandLineParameters;
		private bool _passwordInEnv;
		private bool _events;

		public event PropertyChangedEventHandler PropertyChanged;

		[XmlAttribute("VerifyBackupFile")]
		public bool VerifyBackupFile { get => _verifyBackupFile; set => Set(ref _verifyBackupFile, value); }

		/// <summary>INSERT, UPDATE or REPLACE statements (REPLACE adds --replace).</summary>
		[XmlAttribute("SqlType")]
		public SqlType SqlType { get => _sqlType; set => Set(ref _sqlType, value); }

		/// <summary>--compatible=...; NONE adds nothing.</summary>
		[XmlAttribute("SQLCompatibility")]
		public SqlCompatibility SQLCompatibility { get => _sqlCompatibility; set => Set(ref _sqlCompatibility, value); }

		/// <summary>false adds --column-statistics=0 (mysqldump 8 against older servers); null or true adds nothing.</summary>
		[XmlIgnore]
		public bool? SqlColumnStatistics { get => _sqlColumnStatistics; set => Set(ref _sqlColumnStatistics, value); }

		[XmlAttribute("SqlColumnStatistics")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string SqlColumnStatisticsXml
		{
			get => _sqlColumnStatistics?.ToString().ToLowerInvariant();
			set => SqlColumnStatistics = string.IsNullOrEmpty(value) ? (bool?)null : bool.Parse(value);
		}

		[XmlAttribute("SqlStructure")]
		public bool SqlStructure { get => _sqlStructure; set => Set(ref _sqlStructure, value); }

		[XmlAttribute("SqlData")]
		public bool SqlData { get => _sqlData; set => Set(ref _sqlData, value); }

		[XmlAttribute("SqlColumns")]
		public bool SqlColumns { get => _sqlColumns; set => Set(ref _sqlColumns, value); }

		[XmlAttribute("SqlDelayed")]
		public bool SqlDelayed { get => _sqlDelayed; set => Set(ref _sqlDelayed, value); }

		[XmlAttribute("SqlProcedureFunction")]
		public bool SqlProcedureFunction { get => _sqlProcedureFunction; set => Set(ref _sqlProcedureFunction, value); }

		[XmlAttribute("SqlHexForBlob")]
		public bool SqlHexForBlob { get => _sqlHexForBlob; set => Set(ref _sqlHexForBlob, value); }

		[XmlAttribute("SqlDisableFk")]
		public bool SqlDisableFk { get => _sqlDisableFk; set => Set(ref _sqlDisableFk, value); }

		[XmlAttribute("SqlDropDatabase")]
		public bool SqlDropDatabase { get => _sqlDropDatabase; set => Set(ref _sqlDropDatabase, value); }

		[XmlAttribute("SqlDropTable")]
		public bool SqlDropTable { get => _sqlDropTable; set => Set(ref _sqlDropTable, value); }

		[XmlAttribute("SqlBackQuotes")]
		public bool SqlBackQuotes { get => _sqlBackQuotes; set => Set(ref _sqlBackQuotes, value); }

		[XmlAttribute("SqlIgnore")]
		public bool SqlIgnore { get => _sqlIgnore; set => Set(ref _sqlIgnore, value); }

		[XmlAttribute("SqlExtended")]
		public bool SqlExtended { get => _sqlExtended; set => Set(ref _sqlExtended, value); }

		[XmlAttribute("SqlUseTransaction")]
		public bool SqlUseTransaction { get => _sqlUseTransaction; set => Set(ref _sqlUseTransaction, value); }

		[XmlAttribute("SQLIncludeComments")]
		public bool SQLIncludeComments { get => _sqlIncludeComments; set => Set(ref _sqlIncludeComments, value); }

		/// <summary>CREATE TABLE becomes CREATE TABLE IF NOT EXISTS (the dump is rewritten after mysqldump).</summary>
		[XmlAttribute("SqlIfNotExists")]
		public bool SqlIfNotExists { get => _sqlIfNotExists; set => Set(ref _sqlIfNotExists, value); }

		/// <summary>Comment lines put at the dump's top ("\n" separates them).</summary>
		[XmlAttribute("SQLHeaderComment")]
		public string SQLHeaderComment { get => _sqlHeaderComment; set => Set(ref _sqlHeaderComment, value); }

		/// <summary>--max_allowed_packet, in megabytes.</summary>
		[XmlAttribute("MaxAllowedPacket")]
		public int MaxAllowedPacket { get => _maxAllowedPacket; set => Set(ref _maxAllowedPacket, value); }

		[XmlAttribute("NoCreateDatabaseStatement")]
		public bool NoCreateDatabaseStatement { get => _noCreateDatabaseStatement; set => Set(ref _noCreateDatabaseStatement, value); }

		[XmlAttribute("LockTables")]
		public bool LockTables { get => _lockTables; set => Set(ref _lockTables, value); }

		[XmlAttribute("ExtraCommandLineParameters")]
		public string ExtraCommandLineParameters { get => _extraCommandLineParameters; set => Set(ref _extraCommandLineParameters, value); }

		/// <summary>The password goes to the tools in MYSQL_PWD instead of on their command line.</summary>
		[XmlAttribute("PasswordInEnv")]
		public bool PasswordInEnv { get => _passwordInEnv; set => Set(ref _passwordInEnv, value); }

		[XmlAttribute("Events")]
		public bool Events { get => _events; set => Set(ref _events, value); }

		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return;
			}

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
