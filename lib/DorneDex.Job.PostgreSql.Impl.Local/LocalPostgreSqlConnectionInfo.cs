using System.Xml.Serialization;
using Tortevik.SqlServerMeta;

namespace DorneDex.Job.PostgreSql.Impl.Local
{
	/// <summary>
	/// A PostgreSQL server on this machine: the network connection's settings without the SSH
	/// tunnel (UseSsh is always false); its jobs also take whole-cluster copies with pg_basebackup.
	/// </summary>
	public class LocalPostgreSqlConnectionInfo : PostgreSqlConnectionInfo
	{
		[XmlIgnore]
		public override bool UseSsh
		{
			get => false;
			set { }
		}

		public override ServerType GetServerType() => ServerType.LocalPostgreSql;
	}
}
