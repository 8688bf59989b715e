/*
 * Carries the options of a scripted SQL Server backup between the desktop apps and the service as
 * a data contract. It can travel where BaseBackupOptionsInfo is declared, such as a backup job's
 * options, because that base lists it as a known type. Each Script flag selects one kind of object
 * to script, and the last three members set the target server version, the target engine and
 * whether a snapshot is taken.
 */
using System.Runtime.Serialization;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	/// <summary>The options of a SQL Server backup made as a script (when the server's own backup cannot be had): what is scripted, for which server version and engine, and whether from a snapshot.</summary>
	[DataContract]
	public class RemoteSqlBackupOptionsInfo : BaseBackupOptionsInfo
	{
		/// <summary>
		/// A flag the sender leaves out deserializes as false, so that kind of object is not
		/// scripted.
		/// </summary>
		[DataMember]
		public bool ScriptDatabaseHeader { get; set; }

		[DataMember]
		public bool ScriptRolesAndUsers { get; set; }

		[DataMember]
		public bool ScriptSchemas { get; set; }

		[DataMember]
		public bool ScriptUserDefinedTypes { get; set; }

		[DataMember]
		public bool ScriptAssemblies { get; set; }

		[DataMember]
		public bool ScriptUserDefinedAggregates { get; set; }

		[DataMember]
		public bool ScriptUserDefinedFunctionsAndProcedures { get; set; }

		[DataMember]
		public bool ScriptViews { get; set; }

		[DataMember]
		public bool ScriptTables { get; set; }

		[DataMember]
		public bool ScriptData { get; set; }

		[DataMember]
		public bool ScriptIndexes { get; set; }

		[DataMember]
		public bool ScriptTriggers { get; set; }

		[DataMember]
		public bool ScriptFullTextCatalogs { get; set; }

		[DataMember]
		public bool ScriptCheckConstraints { get; set; }

		[DataMember]
		public bool ScriptCertificates { get; set; }

		[DataMember]
		public bool ScriptPermissions { get; set; }

		[DataMember]
		public bool ScriptXmlSchemaCollections { get; set; }

		[DataMember]
		public bool IncludeIfNotExists { get; set; }

		[DataMember]
		public bool ContinueScriptingOnError { get; set; }

		/// <summary>
		/// These two types come from the scripting library's namespace, so their serialized values
		/// are that library's enum values.
		/// </summary>
		[DataMember]
		public SqlServerVersion TargetVersion { get; set; }

		[DataMember]
		public TSqlEngineType TargetEngineType { get; set; }

		[DataMember]
		public bool CreateSnapshot { get; set; }
	}
}
