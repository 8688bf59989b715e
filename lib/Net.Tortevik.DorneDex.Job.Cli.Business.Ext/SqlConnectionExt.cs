using System;
using System.Data.SqlClient;
using Tortevik.NET.DorneDex.Job.Sql.Business;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Ext
{
	/// <summary>
	/// The versions a restore compares when the server cannot read a backup (error 3241): the
	/// server's own, and the one that wrote the backup file (major.minor.build, as a backup header holds it).
	/// </summary>
	internal static class SqlConnectionExt
	{
		public static Version GetSqlServerVersion(this SqlConnection connection)
		{
			using (var command = SqlServerHelper.CreateCommand(connection, "SELECT CONVERT(nvarchar(128), SERVERPROPERTY('ProductVersion'))"))
			{
				return Version.TryParse(command.ExecuteScalar() as string, out var version) ? new Version(version.Major, version.Minor, Math.Max(version.Build, 0)) : null;
			}
		}

		public static Version GetSqlServerVersionOfBackupFile(this SqlConnection connection, string backupFile)
		{
			using (var command = SqlServerHelper.CreateCommand(connection, "RESTORE HEADERONLY FROM DISK = @backupFile"))
			{
				command.Parameters.AddWithValue("@backupFile", backupFile);
				using (var reader = command.ExecuteReader())
				{
					return reader.Read()
						? new Version(Convert.ToInt32(reader["SoftwareVersionMajor"]), Convert.ToInt32(reader["SoftwareVersionMinor"]), Convert.ToInt32(reader["SoftwareVersionBuild"]))
						: null;
				}
			}
		}
	}
}
