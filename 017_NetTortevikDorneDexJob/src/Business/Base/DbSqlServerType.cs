/*
 * Wraps a ServerType value as an IDbServerType; the parameterless constructor leaves it at the
 * enum default, and ToString prints the enum value.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Job.Business.Base
{
	public class DbSqlServerType : IDbServerType
	{
		public DbSqlServerType() { }
		public DbSqlServerType(ServerType serverType)
		{
			ServerType = serverType;
		}

		public ServerType ServerType { get; set; }

		public override string ToString()
		{
			return ServerType.ToString();
		}
	}
}
