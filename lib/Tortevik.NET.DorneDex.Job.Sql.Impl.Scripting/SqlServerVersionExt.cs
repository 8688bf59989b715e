using System;
using SmoSqlServerVersion = Microsoft.SqlServer.Management.Smo.SqlServerVersion;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
	/// <summary>
	/// The script's target version as SMO names it (same names); Default is the newest version the
	/// job knows (Version160).
	/// </summary>
	public static class SqlServerVersionExt
	{
		public static SmoSqlServerVersion ToSmo(this SqlServerVersion version)
		{
			return version == SqlServerVersion.Default
				? SmoSqlServerVersion.Version160
				: (SmoSqlServerVersion)Enum.Parse(typeof(SmoSqlServerVersion), version.ToString());
		}
	}
}
