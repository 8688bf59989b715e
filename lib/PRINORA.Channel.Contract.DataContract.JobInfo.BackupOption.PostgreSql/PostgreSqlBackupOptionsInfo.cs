using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql
{
	/// <summary>The options of a PostgreSQL dump (pg_dump's options), and the arguments added to it.</summary>
	[DataContract]
	public class PostgreSqlBackupOptionsInfo : BaseBackupOptionsInfo
	{
		/// <summary>
		/// Encoding and CustomArgument read as null when absent.
		/// </summary>
		[DataMember]
		public string Encoding { get; set; }

		[DataMember]
		public bool Create { get; set; }

		[DataMember]
		public string CustomArgument { get; set; }

		[DataMember]
		public bool Blobs { get; set; }

		[DataMember]
		public bool NoPrivileges { get; set; }

		[DataMember]
		public bool Data { get; set; }

		[DataMember]
		public bool Schema { get; set; }

		[DataMember]
		public bool Oids { get; set; }

		/// <summary>
		/// The only nullable number here, so unset stays null rather than 0.
		/// </summary>
		[DataMember]
		public int? LockWaitTimeout { get; set; }

		[DataMember]
		public bool Clean { get; set; }

		[DataMember]
		public bool NoOwner { get; set; }

		[DataMember]
		public bool IfExists { get; set; }

		/// <summary>
		/// DataContractSerializer throws on a PostgreSqlFileFormat value it does not define.
		/// </summary>
		[DataMember]
		public PostgreSqlFileFormat FileFormat { get; set; }
	}
}
