using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
	/// <summary>
	/// A job connection's SQL connection, and the versions a restore compares: the server's and the
	/// one that wrote a backup file (a backup can't be restored on an older server).
	/// </summary>
	public static class SqlConnectionExt
	{
		public static SqlConnection CreateSqlConnection(this IDatabaseConnectionInfo connectionInfo, string initialDatabase)
		{
			return SqlServerHelper.CreateSqlConnection(connectionInfo, initialDatabase);
		}

		/// <summary>The server's version (SERVERPROPERTY('ProductVersion')); null when unreadable.</summary>
		public static Version GetSqlServerVersion(this SqlConnection connection)
		{
			using (var command = SqlServerHelper.CreateCommand(connection, "SELECT CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR(128))", ConnectionDefs.LocalSqlShortTimeout))
			{
				return Version.TryParse(command.ExecuteScalar() as string ?? string.Empty, out var version) ? version : null;
			}
		}

		/// <summary>
		/// The version of the server that wrote the backup file (RESTORE HEADERONLY, first backup set).
		/// </summary>
		public static Version GetSqlServerVersionOfBackupFile(this SqlConnection connection, string path)
		{
			using (var command = SqlServerHelper.CreateCommand(connection, "RESTORE HEADERONLY FROM DISK = @file", ConnectionDefs.LocalSqlShortTimeout))
			{
				command.Parameters.AddWithValue("@file", path);
				using (var reader = command.ExecuteReader())
				{
					return ReadBackupSoftwareVersion(reader);
				}
			}
		}

		/// <summary>
		/// SoftwareVersionMajor.SoftwareVersionMinor.SoftwareVersionBuild of the header's first row;
		/// null without a row or with one of them NULL.
		/// </summary>
		public static Version ReadBackupSoftwareVersion(IDataReader reader)
		{
			if (!reader.Read())
				return null;

			int? Column(string name)
			{
				var index = reader.GetOrdinal(name);
				return reader.IsDBNull(index) ? (int?)null : Convert.ToInt32(reader.GetValue(index), CultureInfo.InvariantCulture);
			}

			var major = Column("SoftwareVersionMajor");
			var minor = Column("SoftwareVersionMinor");
			var build = Column("SoftwareVersionBuild");
			return major.HasValue && minor.HasValue && build.HasValue ? new Version(major.Value, minor.Value, build.Value) : null;
		}
	}
}
