using System.Runtime.Serialization;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql
{
	/// <summary>The options of a MySQL dump (mysqldump's options), and the command line added to it.</summary>
	[DataContract]
	public class MySqlBackupOptionsInfo : BaseBackupOptionsInfo
	{
		/// <summary>
		/// [DataContract] with no Name: the wire names are the class and property names, so
		/// renaming either changes the contract.
		/// </summary>
		[DataMember]
		public SqlType SqlType { get; set; }

		[DataMember]
		public SqlCompatibility SqlCompatibility { get; set; }

		/// <summary>
		/// The only nullable option here, so it has three states: true, false and not set.
		/// </summary>
		[DataMember]
		public bool? SqlColumnStatistics { get; set; }

		[DataMember]
		public bool SqlStructure { get; set; }

		[DataMember]
		public bool SqlColumns { get; set; }

		[DataMember]
		public bool SqlDelayed { get; set; }

		[DataMember]
		public bool SqlProcedureFunction { get; set; }

		[DataMember]
		public bool SqlHexForBlob { get; set; }

		[DataMember]
		public bool SqlDisableFk { get; set; }

		[DataMember]
		public bool SqlDropDatabase { get; set; }

		[DataMember]
		public bool SqlBackQuotes { get; set; }

		[DataMember]
		public bool SqlIgnore { get; set; }

		[DataMember]
		public bool SqlExtended { get; set; }

		[DataMember]
		public string SqlHeaderComment { get; set; }

		/// <summary>
		/// A plain int that reads as 0 when absent.
		/// </summary>
		[DataMember]
		public int MaxAllowedPacket { get; set; }

		[DataMember]
		public bool SqlDropTable { get; set; }

		[DataMember]
		public bool SqlUseTransaction { get; set; }

		[DataMember]
		public bool NoCreateDatabaseStatement { get; set; }

		[DataMember]
		public bool SqlIncludeComments { get; set; }

		/// <summary>
		/// Spelled SqlIfNoExists, while PhpMyAdminBackupOptionsInfo uses SqlIfNotExists; the wire
		/// names differ, so the two types do not line up member by member.
		/// </summary>
		[DataMember]
		public bool SqlIfNoExists { get; set; }

		[DataMember]
		public bool LockTables { get; set; }

		[DataMember]
		public bool SqlData { get; set; }

		/// <summary>
		/// Null when not sent.
		/// </summary>
		[DataMember]
		public string ExtraCommandLineParameters { get; set; }

		[DataMember]
		public bool PasswordInEnv { get; set; }

		[DataMember]
		public bool Events { get; set; }
	}
}
