using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.Attributes;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
	/// <summary>
	/// The SQL export options of a phpMyAdmin job. Each property marked with PhpMyAdminParamName
	/// becomes a field of the export form (ExportHelper, MySQLExporter): a true flag is sent, a false
	/// one left out, an enum sent by its parameter name. Kept as XML attributes of the job's settings.
	/// </summary>
	public class PhpMyAdminBackupOptions : IDatabaseBackupOptions
	{
		/// <summary>
		/// Raised by Set only when a value actually changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// These values are the defaults of a new job. They also hold for any attribute missing
		/// from stored XML, since XmlSerializer builds the object through its constructor first.
		/// </summary>
		private SqlType _sqlType = SqlType.INSERT;
		private SqlCompatibility _sqlCompatibility = SqlCompatibility.NONE;
		private FileCharSet _charSet = FileCharSet.utf_8;
		private string _sqlHeaderComment = string.Empty;
		private bool _sqlIncludeComments = true;
		private bool _sqlAutoIncrement = true;
		private bool _sqlBackQuotes = true;
		private bool _sqlColumns = false;
		private bool _sqlData = true;
		private bool _sqlDates = false;
		private bool _sqlDelayed = false;
		private bool _sqlDisableFk = false;
		private bool _sqlDropDatabase = false;
		private bool _sqlDropTable = true;
		private bool _sqlExtended = true;
		private bool _sqlHexForBlob = true;
		private bool _sqlIfNotExists = false;
		private bool _sqlIgnore = false;
		private int _sqlMaxQuerySize = 50000;
		private bool _sqlProcedureFunction = true;
		private bool _sqlStructure = true;
		private bool _sqlUseTransaction = true;
		private ServerCompression _serverCompression = ServerCompression.None;
		private bool _verifyBackupFile = false;

		/// <summary>INSERT, UPDATE or REPLACE statements.</summary>
		[PhpMyAdminParamName("sql_type")]
		[XmlAttribute("SqlType")]
		public SqlType SqlType { get => _sqlType; set => Set(ref _sqlType, value); }

		/// <summary>SQL compatibility mode of the dump.</summary>
		[PhpMyAdminParamName("sql_compatibility")]
		[XmlAttribute("SqlCompatibility")]
		public SqlCompatibility SqlCompatibility { get => _sqlCompatibility; set => Set(ref _sqlCompatibility, value); }

		/// <summary>Charset of the file (sent as charset_of_file by the query builders, not as an option).</summary>
		[XmlAttribute("CharSet")]
		public FileCharSet CharSet { get => _charSet; set => Set(ref _charSet, value); }

		/// <summary>Comment written at the top of the dump; never null (the export form sends every non-flag option).</summary>
		[PhpMyAdminParamName("sql_header_comment")]
		[XmlAttribute("SqlHeaderComment")]
		public string SqlHeaderComment { get => _sqlHeaderComment; set => Set(ref _sqlHeaderComment, value ?? string.Empty); }

		[PhpMyAdminParamName("sql_include_comments")]
		[XmlAttribute("SqlIncludeComments")]
		public bool SqlIncludeComments { get => _sqlIncludeComments; set => Set(ref _sqlIncludeComments, value); }

		[PhpMyAdminParamName("sql_auto_increment")]
		[XmlAttribute("SqlAutoIncrement")]
		public bool SqlAutoIncrement { get => _sqlAutoIncrement; set => Set(ref _sqlAutoIncrement, value); }

		[PhpMyAdminParamName("sql_backquotes")]
		[XmlAttribute("SqlBackQuotes")]
		public bool SqlBackQuotes { get => _sqlBackQuotes; set => Set(ref _sqlBackQuotes, value); }

		[PhpMyAdminParamName("sql_columns")]
		[XmlAttribute("SqlColumns")]
		public bool SqlColumns { get => _sqlColumns; set => Set(ref _sqlColumns, value); }

		/// <summary>
		/// Also feeds SqlStructureOrData.
		/// </summary>
		[PhpMyAdminParamName("sql_data")]
		[XmlAttribute("SqlData")]
		public bool SqlData { get => _sqlData; set => Set(ref _sqlData, value); }

		[PhpMyAdminParamName("sql_dates")]
		[XmlAttribute("SqlDates")]
		public bool SqlDates { get => _sqlDates; set => Set(ref _sqlDates, value); }

		[PhpMyAdminParamName("sql_delayed")]
		[XmlAttribute("SqlDelayed")]
		public bool SqlDelayed { get => _sqlDelayed; set => Set(ref _sqlDelayed, value); }

		[PhpMyAdminParamName("sql_disable_fk")]
		[XmlAttribute("SqlDisableFk")]
		public bool SqlDisableFk { get => _sqlDisableFk; set => Set(ref _sqlDisableFk, value); }

		[PhpMyAdminParamName("sql_drop_database")]
		[XmlAttribute("SqlDropDatabase")]
		public bool SqlDropDatabase { get => _sqlDropDatabase; set => Set(ref _sqlDropDatabase, value); }

		[PhpMyAdminParamName("sql_drop_table")]
		[XmlAttribute("SqlDropTable")]
		public bool SqlDropTable { get => _sqlDropTable; set => Set(ref _sqlDropTable, value); }

		[PhpMyAdminParamName("sql_extended")]
		[XmlAttribute("SqlExtended")]
		public bool SqlExtended { get => _sqlExtended; set => Set(ref _sqlExtended, value); }

		[PhpMyAdminParamName("sql_hex_for_blob")]
		[XmlAttribute("SqlHexForBlob")]
		public bool SqlHexForBlob { get => _sqlHexForBlob; set => Set(ref _sqlHexForBlob, value); }

		[PhpMyAdminParamName("sql_if_not_exists")]
		[XmlAttribute("SqlIfNotExists")]
		public bool SqlIfNotExists { get => _sqlIfNotExists; set => Set(ref _sqlIfNotExists, value); }

		[PhpMyAdminParamName("sql_ignore")]
		[XmlAttribute("SqlIgnore")]
		public bool SqlIgnore { get => _sqlIgnore; set => Set(ref _sqlIgnore, value); }

		/// <summary>
		/// Sent as its number, like the other non-flag options.
		/// </summary>
		[PhpMyAdminParamName("sql_max_query_size")]
		[XmlAttribute("SqlMaxQuerySize")]
		public int SqlMaxQuerySize { get => _sqlMaxQuerySize; set => Set(ref _sqlMaxQuerySize, value); }

		[PhpMyAdminParamName("sql_procedure_function")]
		[XmlAttribute("SqlProcedureFunction")]
		public bool SqlProcedureFunction { get => _sqlProcedureFunction; set => Set(ref _sqlProcedureFunction, value); }

		/// <summary>
		/// Sent under both names. With this flag false, SqlStructureOrData sends "data" even when
		/// SqlData is false too; both true give "structure_and_data".
		/// </summary>
		[PhpMyAdminParamName("sql_structure")]
		[PhpMyAdminParamName("sql_create_table")]
		[XmlAttribute("SqlStructure")]
		public bool SqlStructure { get => _sqlStructure; set => Set(ref _sqlStructure, value); }

		/// <summary>SqlStructure and SqlData as phpMyAdmin 3.4 and later take them, in one parameter.</summary>
		[PhpMyAdminParamName("sql_structure_or_data")]
		[XmlIgnore]
		public string SqlStructureOrData => SqlStructure ? (SqlData ? "structure_and_data" : "structure") : "data";

		[PhpMyAdminParamName("sql_use_transaction")]
		[XmlAttribute("SqlUseTransaction")]
		public bool SqlUseTransaction { get => _sqlUseTransaction; set => Set(ref _sqlUseTransaction, value); }

		/// <summary>Compression done by the server (the download is then an archive).</summary>
		[XmlAttribute("ServerCompression")]
		public ServerCompression ServerCompression { get => _serverCompression; set => Set(ref _serverCompression, value); }

		/// <summary>
		/// Has no PhpMyAdminParamName, so it never reaches the export form and is kept only in the
		/// job's XML.
		/// </summary>
		[XmlAttribute("VerifyBackupFile")]
		public bool VerifyBackupFile { get => _verifyBackupFile; set => Set(ref _verifyBackupFile, value); }

		public override string ToString()
		{
			// Lists only the main options, not every flag.
			return $"SqlType: {SqlType}; Compatibility: {SqlCompatibility}; CharSet: {CharSet}; Structure: {SqlStructure}; Data: {SqlData}; ServerCompression: {ServerCompression}";
		}

		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Equals(object, object) copes with nulls and boxed values. An equal value leaves the
			// field alone and raises no event.
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			// Raised after the field is stored, so handlers read the new value. CallerMemberName
			// supplies the property's name.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
