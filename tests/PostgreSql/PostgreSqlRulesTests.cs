using System;
using System.Linq;
using DorneDex.Job.PostgreSql.Business;
using DorneDex.Job.PostgreSql.Helper;
using DorneDex.Job.PostgreSql.Helper.CliArgs;
using DorneDex.Job.PostgreSql.Helper.Ext;
using DorneDex.Job.PostgreSql.Impl;
using Xunit;

namespace Tests.PostgreSql
{
	/// <summary>The rules the PostgreSQL job's tool runs rest on: versions, command lines, environment.</summary>
	public class PostgreSqlRulesTests
	{
		/// <summary>
		/// With SSH on, the tools are pointed at localhost and SshMappedPort (15432) instead of the
		/// server and its port.
		/// </summary>
		private static PostgreSqlConnectionInfo Connection(bool useSsh = false) => new PostgreSqlConnectionInfo
		{
			Server = "db1",
			Port = 5433,
			Login = "admin",
			Password = "pw",
			UseSsh = useSsh,
			SshMappedPort = 15432
		};

		[Theory]
		[InlineData("90605", "9.6.5")]
		[InlineData("110002", "11.0.2")]
		[InlineData("150004", "15.0.4")]
		[InlineData("15.4", null)]
		[InlineData(null, null)]
		public void ServerVersionNumber_GivesTheVersion(string number, string expected)
		{
			// The number reads as major*10000 + minor*100 + patch: 90605 gives 9.6.5 and 110002
			// gives 11.0.2. A dotted string or null gives null.
			Assert.Equal(expected, VersionHelper.CalcPgVersion(number)?.ToString());
		}

		[Theory]
		[InlineData(null, typeof(PostgreSqlCommandLineArgument110), "pid")]
		[InlineData("16.2", typeof(PostgreSqlCommandLineArgument110), "pid")]
		[InlineData("9.6.5", typeof(PostgreSqlCommandLineArgument92), "pid")]
		[InlineData("9.1.24", typeof(PostgreSqlCommandLineArgument91), "procpid")]
		public void ToolsVersion_PicksTheCommandLines(string version, Type expected, string processIdColumn)
		{
			// A null tools version gets the newest command lines. 9.6.5 gets the 9.2 ones, and
			// 9.1.24 the 9.1 ones, which name the column procpid.
			var commandLines = PostgreSqlCommandLineFactory.GetInstance(version == null ? null : new Version(version));

			Assert.IsType(expected, commandLines);
			// The database name's quote is doubled, so o'brien is written 'o''brien'.
			Assert.Contains("pg_stat_activity." + processIdColumn + ") from pg_stat_activity where datname = 'o''brien'", commandLines.GetRevokeConnectionQuery("o'brien"));
		}

		[Theory]
		[InlineData("16.2", null, false, "--file=/b/shop.dump --format=c --if-exists --no-owner")]
		[InlineData("11.2", null, false, "--file=/b/shop.dump --format=c --if-exists --no-owner --oids")]
		[InlineData("9.3.1", null, false, "--file=/b/shop.dump --format=c --no-owner --oids")]
		[InlineData(null, "-Ft --no-owner", true, "-Ft --no-owner --file=/b/shop.dump --if-exists")]
		public void DumpCommandLine_AddsTheOptionsThisPgDumpHas_AfterTheCustomArguments(string version, string custom, bool useSsh, string expectedOptions)
		{
			var options = new PostgreSqlBackupOptions
			{
				CustomArguments = custom,
				File = "/b/shop.dump",
				FileFormat = PgDumpFileFormat.Custom,
				IfExists = true,
				NoOwner = true,
				Oids = true
			};

			// Custom arguments come first. Options they already cover are not added again: with
			// "-Ft --no-owner" there is no --format and no second --no-owner.
			var args = PostgreSqlCommandLineFactory.GetInstance(version == null ? null : new Version(version)).GetArgsForDump(Connection(useSsh), "shop", options);

			// In the rows above, 16.2 gets no --oids and 9.3.1 gets no --if-exists.
			var host = useSsh ? "--host=\"localhost\" --port=15432" : "--host=\"db1\" --port=5433";
			Assert.Equal(host + " --username=\"admin\" --dbname=\"shop\" --no-password " + expectedOptions, args);
		}

		[Theory]
		[InlineData(PasswordSetterType.Environment, SslMode.Require, "PGPASSWORD=pw,PGSSLMODE=require")]
		[InlineData(PasswordSetterType.File, SslMode.VerifyFull, "PGSSLMODE=verify-full")]
		public void ToolEnvironment_CarriesThePasswordOnlyWhenSetThere_AndTheSslMode(PasswordSetterType setter, SslMode sslMode, string expected)
		{
			var connection = Connection();
			connection.PasswordSetterType = setter;
			connection.SslMode = sslMode;

			// PGPASSWORD is set only with the Environment setter. The SSL mode is written in
			// libpq's form, such as "verify-full".
			Assert.Equal(expected, string.Join(",", connection.GetEnvironmentVariables().Select(x => x.Key + "=" + x.Value)));
		}

		[Fact]
		public void PasswordFile_MadeOnFirstUse_HoldsTheEntry()
		{
			var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dornedex-pgpass-" + Guid.NewGuid().ToString("N"), "pgpass.conf");
			// PGPASSFILE is process-wide, so the old value is put back in finally.
			var old = Environment.GetEnvironmentVariable("PGPASSFILE");
			Environment.SetEnvironmentVariable("PGPASSFILE", file);
			try
			{
				// Neither the file nor its folder exists yet; this call makes them.
				PgpassConfHelper.SetPgpassConfPassword(Connection());

				// The entry reads host:port:database:user:password, with * for any database.
				Assert.Equal("db1:5433:*:admin:pw", System.IO.File.ReadAllText(file));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PGPASSFILE", old);
				System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(file), true);
			}
		}
	}
}
