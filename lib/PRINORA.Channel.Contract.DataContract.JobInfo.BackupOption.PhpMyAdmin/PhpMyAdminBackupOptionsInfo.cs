using System.Runtime.Serialization;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin
{
	/// <summary>The options of a phpMyAdmin export, and whether the server compresses it.</summary>
	[DataContract]
	public class PhpMyAdminBackupOptionsInfo : BaseBackupOptionsInfo
	{
		/// <summary>
		/// Wire names follow the class and property names; renaming either breaks the contract.
		/// </summary>
		[DataMember]
		public SqlType SqlType { get; set; }

		[DataMember]
		public SqlCompatibility SqlCompatibility { get; set; }

		[DataMember]
		public FileCharSet CharSet { get; set; }

		[DataMember]
		public string SqlHeaderComment { get; set; }

		[DataMember]
		public bool SqlIncludeComments { get; set; }

		[DataMember]
		public bool SqlAutoIncrement { get; set; }

		[DataMember]
		public bool SqlBackQuotes { get; set; }

		[DataMember]
		public bool SqlColumns { get; set; }

		[DataMember]
		public bool SqlData { get; set; }

		[DataMember]
		public bool SqlDates { get; set; }

		[DataMember]
		public bool SqlDelayed { get; set; }

		[DataMember]
		public bool SqlDisableFk { get; set; }

		[DataMember]
		public bool SqlDropDatabase { get; set; }

		[DataMember]
		public bool SqlDropTable { get; set; }

		[DataMember]
		public bool SqlExtended { get; set; }

		[DataMember]
		public bool SqlHexForBlob { get; set; }

		/// <summary>
		/// Spelled SqlIfNotExists, while MySqlBackupOptionsInfo has SqlIfNoExists.
		/// </summary>
		[DataMember]
		public bool SqlIfNotExists { get; set; }

		[DataMember]
		public bool SqlIgnore { get; set; }

		/// <summary>
		/// A plain int that reads as 0 when absent.
		/// </summary>
		[DataMember]
		public int SqlMaxQuerySize { get; set; }

		[DataMember]
		public bool SqlProcedureFunction { get; set; }

		[DataMember]
		public bool SqlStructure { get; set; }

		[DataMember]
		public bool SqlUseTransaction { get; set; }

		/// <summary>
		/// Present only in this type, not in the MySQL options.
		/// </summary>
		[DataMember]
		public bool ServerCompression { get; set; }
	}
}
